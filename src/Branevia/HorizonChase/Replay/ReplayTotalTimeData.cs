/*
 * Keeps a precomputed total race time for each race's bundled replay, so the time can be looked up
 * without decoding the replay. Bake reads every race's replay file from streaming assets, decodes
 * it and stores its total time in the serialized list. Init then copies the list into a lookup
 * dictionary. Bake leaves that dictionary empty, so Init has to run after it before
 * GetReplayTotalTime finds anything.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Branevia.Pattern.Singleton;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.Replay
{
    [System.Serializable]
    public class ReplayTotalTime
    {
        public string RaceItemId;
        public float TotalTime;
    }
    
    public class ReplayTotalTimeData : SingletonResourceScriptableObject<ReplayTotalTimeData>
    {
        /// <summary>
        /// Serialized list filled by Bake. Init throws if two entries share a RaceItemId, since
        /// Dictionary.Add rejects duplicates.
        /// </summary>
        public List<ReplayTotalTime> ReplayTotalTimeList;

        private Dictionary<string, ReplayTotalTime> _replayTotalTimeDict;

        public static void Init()
        {
            Instance._replayTotalTimeDict = new Dictionary<string, ReplayTotalTime>();
            foreach (var replayTotalTime in Instance.ReplayTotalTimeList)
            {
                Instance._replayTotalTimeDict.Add(replayTotalTime.RaceItemId, replayTotalTime);
            }
        }
        
        public static void Bake()
        {
            Instance.ReplayTotalTimeList = new List<ReplayTotalTime>();
            Instance._replayTotalTimeDict = new Dictionary<string, ReplayTotalTime>();
            
            foreach (Race race in GameItemContainer.Instance.GetRacesList())
            {
                // Races without a readable replay file are skipped and get no entry.
                byte[] data = Instance.GetReplayData(race.ItemId);

                if (data == null)
                {
                    continue;
                }
                
                // GetDeserialize throws on rejected or malformed data, and nothing here catches
                // it, so the bake stops.
                ReplayData replayData = ReplaySerializer.GetDeserialize(data);

                
                ReplayTotalTime replayTotalTime = new ReplayTotalTime
                {
                    RaceItemId = race.ItemId,
                    TotalTime = replayData.TotalTime
                };
                
                Instance.ReplayTotalTimeList.Add(replayTotalTime);
            }
        }

        /// <summary>
        /// Same v1-then-v2 lookup as LocalReplaySerialization.GetReplayData, but keyed by the given
        /// race id; any failure yields null.
        /// </summary>
        private byte[] GetReplayData(string raceItemId)
        {
            try
            {
                int fileVersion = 1;
                string path =
                    $"{Application.streamingAssetsPath}/Replays/v{fileVersion}/{raceItemId}.replay";
                if (!File.Exists(path))
                {
                    fileVersion = 2;
                    path =
                        $"{Application.streamingAssetsPath}/Replays/v{fileVersion}/{raceItemId}.replay";
                }

                byte[] fileBytes;
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    BinaryFormatter bf = new BinaryFormatter { Binder = new ByteArrayOnlyBinder() };
                    fileBytes = (byte[]) bf.Deserialize(fileStream);
                }

                return fileBytes;
            }
            catch
            {
                return null;
            }
        }

        public float GetReplayTotalTime(string raceItemId)
        {
            // Before Init, and for unknown ids, the total time is 0.
            if (_replayTotalTimeDict == null)
            {
                return 0f;
            }

            if (_replayTotalTimeDict.TryGetValue(raceItemId, out ReplayTotalTime replayTotalTime))
            {
                return replayTotalTime.TotalTime;
            }

            return 0f;
        }
    }
}
