/*
 * Holds one user's live-trials ghost data in sixteen fixed slots, one per track number, and
 * converts it to and from the server byte layouts. Metadata is a version byte, a two-byte season
 * id, then six-byte entries (slot, car index, float time). Replay data is a run of length-prefixed
 * sections, where a section's order gives its slot. The constructor pre-fills TrackData with
 * sixteen nulls so that LoadData can assign sections by index. SerializeCupData writes both
 * layouts from the local cache's LiveTrialsData array.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Replay.Platform;
using Branevia.HorizonChase.Replay.Platform.Local;
using Debug = UnityEngine.Debug;

namespace Branevia.HorizonChase.Replay.Model
{
    public class UserReplayDataForLiveTrials
    {
        public const int CurrentGhostDataVersion = 1;

        private const int _dataSizePerTrack = 6;
        private const int _maxTracks = 16;

        private static readonly byte[] _tempData = new byte[131072];

        /// <summary>
        /// Indexed by the slot byte from the metadata; LoadMetadata overwrites only the slots named
        /// in the data and never clears the rest.
        /// </summary>
        public readonly ReplayMetadata[] TrackMetadata = new ReplayMetadata[_maxTracks];
        public readonly DateTime[] CachedMetadataTime = new DateTime[_maxTracks];
        /// <summary>
        /// ClearTrackData keeps this list at sixteen entries; LoadData writes by index and needs
        /// that length.
        /// </summary>
        public readonly List<byte[]> TrackData = new List<byte[]>();
        public readonly DateTime[] CachedTrackDataTime = new DateTime[_maxTracks];

        /// <summary>
        /// Set by LoadMetadata from bytes 1 and 2 of the metadata.
        /// </summary>
        public int SeasonId
        {
            get;
            private set;
        }

        public UserReplayDataForLiveTrials()
        {
            ClearTrackData();
        }

        /// <summary>
        /// Resets every slot to null while keeping the list length that the indexed writes depend
        /// on.
        /// </summary>
        public void ClearTrackData()
        {
            TrackData.Clear();

            for (int i = 0; i < _maxTracks; i++)
            {
                TrackData.Add(null);
            }
        }

        public void LoadMetadata(IReplayPlatformUser user, DateTime updateTime, byte[] rawData)
        {
            if (rawData == null || rawData.Length == 0)
            {
                return;
            }

            if (rawData[0] > CurrentGhostDataVersion)
            {
                Debug.LogError("[UserReplayCupData] Loaded data has invalid version!");
                return;
            }

            // The version byte and both season id bytes must be present before any entry is read.
            if (rawData.Length < 3)
            {
                return;
            }

            SeasonId = BitConverter.ToUInt16(rawData, 1);

            for (int i = 0; i < _maxTracks; i++)
            {
                // 3 accounts for the data version byte and the season id
                int rawDataOffset = 3 + i * _dataSizePerTrack;

                // Example: entry 1 starts at 3 + 6 = 9 and needs bytes 9 to 14, so data shorter
                // than 15 bytes stops there.
                if (rawDataOffset + _dataSizePerTrack > rawData.Length)
                {
                    break;
                }

                int trackId = rawData[rawDataOffset];

                // The slot byte must name one of the sixteen slots; any other value is skipped.
                if (trackId >= _maxTracks)
                {
                    continue;
                }

                CarModel carModel = CarModelDataList.Instance.GetCarModelForReplayServerIndex(rawData[rawDataOffset + 1]);

                if (carModel == null)
                {
                    continue;
                }

                float time = BitConverter.ToSingle(rawData, rawDataOffset + 2);

                CachedMetadataTime[trackId] = updateTime;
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
        /// Section n goes to slot n. Reading stops after sixteen sections or at a truncated length
        /// or body, and a zero length leaves its slot as it was.
        /// </summary>
        public void LoadData(byte[] rawData)
        {
            int raceIndex = 0;

            for (int rawDataOffset = 0; rawDataOffset < rawData.Length;)
            {
                ushort size;

                if (raceIndex >= _maxTracks || rawDataOffset + sizeof(ushort) > rawData.Length)
                {
                    break;
                }

                rawDataOffset = BytePacker.UnpackShort(rawData, rawDataOffset, out size);

                if (size > 0)
                {
                    if (rawDataOffset + size > rawData.Length)
                    {
                        break;
                    }

                    byte[] sectionData = new byte[size];
                    Array.Copy(rawData, rawDataOffset, sectionData, 0, size);
                    TrackData[raceIndex] = sectionData;
                    CachedTrackDataTime[raceIndex] = DateTime.UtcNow;
                    rawDataOffset += size;
                }

                raceIndex++;
            }
        }

        /// <summary>
        /// The metadata holds one entry per filled slot, packed with no gaps, while the replay data
        /// holds one section per slot, empty ones included. Example: with slots 0 and 2 filled, the
        /// entries sit at offsets 3 and 9 with slot bytes 0 and 2, and the sections are A's size
        /// and bytes, a 0, then C's size and bytes.
        /// </summary>
        public static void SerializeCupData(IInputUser localUser, int seasonId, out byte[] metadata, out byte[] replayData)
        {
            LocalReplayUserData userData = LocalReplayCache.GetCachedData(localUser);
            int metadataCount = userData.LiveTrialsData.Count(data => data != null);

            metadata = new byte[3 + _dataSizePerTrack * metadataCount];
            metadata[0] = CurrentGhostDataVersion;
            BytePacker.PackShort(metadata, 1, (ushort) seasonId);

            int nonNullMetadataCount = 0;

            for (int i = 0; i < userData.LiveTrialsData.Length; i++)
            {
                LocalReplayTrackData raceData = userData.LiveTrialsData[i];

                if (raceData == null)
                {
                    continue;
                }

                CarModel carModel = CarModelDataList.Instance.GetCarModelById(raceData.CarId);
                int trackId = i;

                const int offset = 3; // Replay Version (1 byte) and Season Id (2 bytes)
                // Uses the count of filled slots written so far, not i, so the entries stay
                // contiguous.
                int itemOffset = offset + nonNullMetadataCount * _dataSizePerTrack;
                // The slot index itself is stored so the reader can place each entry despite the
                // packing.
                metadata[itemOffset] = (byte) trackId;
                metadata[itemOffset + 1] = (byte) carModel.ReplayDataIndexOnServer;
                Array.Copy(BitConverter.GetBytes(raceData.Time), 0, metadata, itemOffset + 2, sizeof(float));

                nonNullMetadataCount++;
            }

            int totalSize = 0;

            for (int i = 0; i < userData.LiveTrialsData.Length; i++)
            {
                ushort raceDataSize = 0;
                byte[] raceData = null;

                LocalReplayTrackData localRaceData = userData.LiveTrialsData[i];

                if (localRaceData != null)
                {
                    raceDataSize = (ushort) localRaceData.ReplayData.Length;
                    raceData = localRaceData.ReplayData;
                }

                // Every slot gets a length field, zero for an empty one, so section order stays
                // equal to slot order.
                totalSize = BytePacker.PackShort(_tempData, totalSize, raceDataSize);

                if (raceDataSize > 0 && raceData != null)
                {
                    Array.Copy(raceData, 0, _tempData, totalSize, raceDataSize);
                    totalSize += raceDataSize;
                }
            }

            // Copies only the bytes written in this call out of the shared static buffer.
            int count = totalSize;
            replayData = new byte[count];
            Array.Copy(_tempData, replayData, count);
        }
    }
}
