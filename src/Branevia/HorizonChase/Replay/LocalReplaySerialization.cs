/*
 * Loads and saves replay payloads as byte arrays wrapped by BinaryFormatter, stored under a
 * Replays/v{version} folder with one file per race named from StaticData.Race.ItemId.
 * GetReplayData reads from the streaming assets folder and tries version 1 before version 2.
 * SaveLocally writes to a base path the caller chooses. ByteArrayOnlyBinder limits what reading
 * can resolve.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Branevia.HorizonChase.Data;
using UnityEngine;

namespace Branevia.HorizonChase.Replay
{
    public class LocalReplaySerialization
    {
        public static byte[] GetReplayData(string raceItemId, out int fileVersion)
        {
            try
            {
                fileVersion = 1;
                string path =
                    $"{Application.streamingAssetsPath}/Replays/v{fileVersion}/{StaticData.Race.ItemId}.replay";
                // Version 1 wins when both folders hold the race; the v2 folder is tried only when
                // no v1 file exists.
                if (!File.Exists(path))
                {
                    fileVersion = 2;
                    path =
                        $"{Application.streamingAssetsPath}/Replays/v{fileVersion}/{StaticData.Race.ItemId}.replay";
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
                // Any failure, such as a missing file or a payload the binder rejects, returns
                // null and reports version 1.
                fileVersion = 1;
                return null;
            }
        }
        
        public static void SaveLocally(byte[] data, int fileVersion, string basePath)
        {
            if (!Directory.Exists($"{basePath}/Replays/v{fileVersion}"))
            {
                Directory.CreateDirectory($"{basePath}/Replays/v{fileVersion}");
            }

            // FileMode.Create replaces an existing replay for the same race and version.
            FileStream file = new FileStream($"{basePath}/Replays/v{fileVersion}/{StaticData.Race.ItemId}.replay", FileMode.Create, FileAccess.Write);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(file, data);
            Debug.Log($"FileStream Name: {file.Name}");
            file.Close();
        }
    }

    internal sealed class ByteArrayOnlyBinder : SerializationBinder
    {
        /// <summary>
        /// Every type that needs binding is rejected, so only payloads the formatter reads without
        /// a type lookup, such as a byte array, get through.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            throw new SerializationException($"Unexpected type in replay file: {typeName}");
        }
    }
}
