/*
 * Converts a cup's ghost replays between the server byte layouts and in-memory dictionaries keyed
 * by race item id. LoadMetadata decodes a version byte followed by six-byte entries (race index,
 * car index, float time) into TrackMetadata. It turns race bytes back into item ids through a
 * static table that it rebuilds from the cup's cities. LoadData decodes length-prefixed replay
 * sections, where a section's position gives the race's server index. SerializeCupData builds both
 * byte arrays from the local replay cache, in the same layouts the two loaders read.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;

namespace Branevia.HorizonChase.Replay.Model
{
    public class UserReplayCupData
    {
        /// <summary>
        /// Written as the first metadata byte; LoadMetadata rejects data whose first byte is
        /// larger.
        /// </summary>
        public const int CurrentGhostDataVersion = 1;
        
        /// <summary>
        /// Bytes per metadata entry: race index, car index, then a four-byte float time.
        /// </summary>
        private const int _dataSizePerTrack = 6;
        /// <summary>
        /// Upper bound on the metadata entries LoadMetadata reads; shorter data ends the loop
        /// earlier.
        /// </summary>
        private const int _maxTracks = 16;
        
        /// <summary>
        /// Static scratch buffer that SerializeCupData fills before copying out the used prefix;
        /// its length caps the total replay bytes one call can write.
        /// </summary>
        private static readonly byte[] _tempData = new byte[131072];
        /// <summary>
        /// Maps a race's ReplayDataIndexOnServer (one byte, so 256 slots) to its item id. It is
        /// shared by all instances, and LoadTrackIndexes overwrites only the slots of the cup it is
        /// given.
        /// </summary>
        private static readonly string[] _indexToTrackId = new string[byte.MaxValue + 1];

        /// <summary>
        /// Per race id, the updateTime that came with the metadata which last set that race's
        /// entry.
        /// </summary>
        public readonly Dictionary<string, DateTime> CachedMetadataTime = new Dictionary<string, DateTime>();
        public readonly Dictionary<string, byte[]> TrackData = new Dictionary<string, byte[]>();
        /// <summary>
        /// When LoadData last stored each race's bytes, taken from the UTC clock.
        /// </summary>
        public readonly Dictionary<string, DateTime> CachedTrackDataTime = new Dictionary<string, DateTime>();

        /// <summary>
        /// Replaced with a new dictionary on each LoadMetadata call, even when the data is empty or
        /// has a bad version.
        /// </summary>
        public Dictionary<string, ReplayMetadata> TrackMetadata;

        /// <summary>
        /// Fills the index table from every race of every city in the cup, so that LoadMetadata can
        /// turn stored race bytes back into item ids.
        /// </summary>
        private static void LoadTrackIndexes(Cup cup)
        {
            for (int i = 0; i < cup.CityIds.Count; i++)
            {
                City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);

                for (int j = 0; j < city.RacesIds.Count; j++)
                {
                    Race race = GameItemContainer.Instance.GetGameItem<Race>(city.RacesIds[j]);
                    _indexToTrackId[race.ReplayDataIndexOnServer] = race.ItemId;
                }
            }
        }

        public void LoadMetadata(IReplayPlatformUser user, Cup cup, DateTime updateTime, byte[] rawData)
        {
            // Must run before the entry loop: bytes that no loaded cup has set map to null, and
            // those entries are skipped.
            LoadTrackIndexes(cup);
            TrackMetadata = new Dictionary<string, ReplayMetadata>();

            if (rawData == null || rawData.Length == 0)
            {
                return;
            }

            if (rawData[0] > CurrentGhostDataVersion)
            {
                Debug.LogError("[UserReplayCupData] Loaded data has invalid version!");
                return;
            }

            for (int i = 0; i < _maxTracks; i++)
            {
                // 1 accounts for the data version byte
                int rawDataOffset = 1 + i * _dataSizePerTrack;

                // Stops at the first incomplete entry. Example: entry 2 starts at 1 + 2*6 = 13 and
                // needs bytes 13 to 18, so data shorter than 19 bytes ends the loop there.
                if (rawDataOffset + _dataSizePerTrack > rawData.Length)
                {
                    break;
                }

                int trackIndex = rawData[rawDataOffset];

                if (trackIndex >= _indexToTrackId.Length)
                {
                    continue;
                }

                string trackId = _indexToTrackId[trackIndex];

                if (trackId == null)
                {
                    continue;
                }

                // An entry whose car index has no known model is skipped rather than stored
                // without a car.
                CarModel carModel = CarModelDataList.Instance.GetCarModelForReplayServerIndex(rawData[rawDataOffset + 1]);

                if (carModel == null)
                {
                    continue;
                }

                // The time fills the last four bytes of the entry and is read with BitConverter,
                // the same way SerializeCupData wrote it.
                float time = BitConverter.ToSingle(rawData, rawDataOffset + 2);

                CachedMetadataTime[trackId] = updateTime;
                // A later entry with the same race index replaces an earlier one.
                TrackMetadata[trackId] = new ReplayMetadata()
                {
                    IsOnline = true,
                    TotalTime = time,
                    CarId = carModel.ItemId,
                    PlatformUser = user,
                    UserName = user.Username
                };
            }
        }

        /// <summary>
        /// Reads consecutive sections, each a two-byte length followed by that many bytes; the n-th
        /// section belongs to the race whose server index is n. It stops quietly at a truncated
        /// length or body.
        /// </summary>
        public void LoadData(Cup cup, byte[] rawData)
        {
            int raceIndex = 0;

            for (int rawDataOffset = 0; rawDataOffset < rawData.Length;)
            {
                ushort size;

                if (rawDataOffset + sizeof(ushort) > rawData.Length)
                {
                    break;
                }

                // UnpackShort returns the offset just past the length field.
                rawDataOffset = BytePacker.UnpackShort(rawData, rawDataOffset, out size);

                // A zero length marks a race with no replay, and only raceIndex advances. Example:
                // lengths 0 then 5 leave index 0 empty and store 5 bytes for index 1.
                if (size > 0)
                {
                    if (rawDataOffset + size > rawData.Length)
                    {
                        break;
                    }

                    Race race = cup.GetRaceByServerIndex(raceIndex);

                    // A section whose index the cup does not resolve is still skipped over by its
                    // size.
                    if (race != null)
                    {
                        // Copied into a new array so the stored bytes do not depend on rawData.
                        byte[] sectionData = new byte[size];
                        Array.Copy(rawData, rawDataOffset, sectionData, 0, size);
                        TrackData[race.ItemId] = sectionData;
                        CachedTrackDataTime[race.ItemId] = DateTime.UtcNow;
                    }

                    rawDataOffset += size;
                }

                raceIndex++;
            }
        }

        /// <summary>
        /// Returns the cup's races placed at their server index, with null in the gaps. Example:
        /// indexes 0 and 3 give [race0, null, null, race3], Count 4.
        /// </summary>
        private static List<Race> GetCupRacesByIndex(Cup cup)
        {
            List<Race> racesByIndex = new List<Race>();

            var races = cup.CityIds
                .Select(GameItemContainer.Instance.GetGameItem<City>)
                .SelectMany(city => city.RacesIds)
                .Select(GameItemContainer.Instance.GetGameItem<Race>);

            foreach (Race race in races)
            {
                int index = race.ReplayDataIndexOnServer;

                // Grows the list until position index exists.
                while (racesByIndex.Count - 1 < index)
                {
                    racesByIndex.Add(null);
                }

                racesByIndex[index] = race;
            }

            return racesByIndex;
        }

        /// <summary>
        /// Builds both outputs from the local cache entries whose keys are race ids of this cup.
        /// </summary>
        public static void SerializeCupData(IInputUser localUser, Cup cup, out byte[] metadata, out byte[] replayData)
        {
            var cupRaces = cup.CityIds
                .Select(cityId => GameItemContainer.Instance.GetGameItem<City>(cityId))
                .SelectMany(city => city.RacesIds)
                .ToList();

            LocalReplayUserData userData = LocalReplayCache.GetCachedData(localUser);
            List<LocalReplayTrackData> data = userData.TrackData.Keys
                .Where(track => cupRaces.Contains(track))
                .Select(track => userData.TrackData[track])
                .ToList();

            // One version byte plus one six-byte entry per cached race of this cup, in the cache's
            // key order.
            metadata = new byte[1+_dataSizePerTrack * data.Count];
            metadata[0] = CurrentGhostDataVersion;

            for (int i = 0; i < data.Count; i++)
            {
                LocalReplayTrackData raceData = data[i];
                CarModel carModel = CarModelDataList.Instance.GetCarModelById(raceData.CarId);
                Race race = GameItemContainer.Instance.GetGameItem<Race>(raceData.TrackId);

                const int offset = 1; // Reserved byte for replay version number
                int itemOffset = offset + i * _dataSizePerTrack;
                // The byte casts keep only the low eight bits of each server index.
                metadata[itemOffset] = (byte) race.ReplayDataIndexOnServer;
                metadata[itemOffset+1] = (byte) carModel.ReplayDataIndexOnServer;
                Array.Copy(BitConverter.GetBytes(raceData.Time), 0, metadata, itemOffset + 2, sizeof(float));
            }

            // Replay sections are written for every index from 0 to the cup's highest server
            // index, so LoadData can recover each race from a section's position alone.
            List<Race> cupRacesByIndex = GetCupRacesByIndex(cup);

            int totalSize = 0;
            // Built from data in the same order, so a position found in this list is also that
            // race's position in data.
            List<Race> availableRaces = data
                .Select(raceData => raceData.TrackId)
                .Select(GameItemContainer.Instance.GetGameItem<Race>)
                .ToList();

            for (int i = 0; i < cupRacesByIndex.Count; i++)
            {
                int indexToFind = i;
                int raceIndex = availableRaces.FindIndex(race => race.ReplayDataIndexOnServer == indexToFind);

                // A race with no cached replay still gets a zero length, so later sections keep
                // their positions.
                ushort raceDataSize = 0;
                byte[] raceData = null;

                if (raceIndex >= 0)
                {
                    LocalReplayTrackData localRaceData = data[raceIndex];
                    raceDataSize = (ushort) localRaceData.ReplayData.Length;
                    raceData = localRaceData.ReplayData;
                }

                totalSize = BytePacker.PackShort(_tempData, totalSize, raceDataSize);

                if (raceDataSize > 0)
                {
                    Array.Copy(raceData, 0, _tempData, totalSize, raceDataSize);
                    totalSize += raceDataSize;
                }
            }

            // Only the bytes written in this call are copied out; the rest of the shared buffer is
            // ignored.
            int count = totalSize;
            replayData = new byte[count];
            Array.Copy(_tempData, replayData, count);
        }
    }
}
