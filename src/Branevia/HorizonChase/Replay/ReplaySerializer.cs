/*
 * Records and plays back a ghost replay as a whole ReplayData object passed through
 * BinaryFormatter. Samples added during a race go into one ReplayData, which Serialize writes out.
 * Deserialize or GetDeserialize read a second one through a binder that admits only replay types
 * and simple values. ReadNextSample walks the loaded samples forward with cursor fields and
 * interpolates distance and lateral offset between the two samples around the requested time, so
 * Deserialize must run first and times must not decrease. The getters fall back to empty or zero
 * values while nothing is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Branevia.HorizonChase.Replay.Serializer;
using UnityEngine;
#pragma warning disable IDE1006

namespace Branevia.HorizonChase.Replay
{
    public class ReplaySerializer : IReplaySerializationStrategy
    {
        /// <summary>
        /// Kept apart from the loaded replay, so recording a race does not alter the playback data.
        /// </summary>
        private readonly ReplayData _newReplayData;
        private ReplayData _platformReplayData;

        /// <summary>
        /// Playback cursors into the loaded samples; they only move forward and nothing in this
        /// class resets them, so one instance plays a replay once.
        /// </summary>
        private int _nextSampleIndex = 0;
        private int _nextAnimationSampleIndex = 0;
        private int _nextNitroSampleIndex = 0;

        /// <summary>
        /// The time, distance and lateral values bracketing the last queried time; they all start
        /// at zero, so the first call loads the first sample as the upper end.
        /// </summary>
        private float _nextTime;
        private float _previousTime;
        private float _nextDistance;
        private float _previousDistance;
        private float _nextLateral;
        private float _previousLateral;

        private EventTimeStamp _nextAnimation;
        private EventTimeStamp _nextNitro;

        public ReplaySerializer()
        {
            _newReplayData = new ReplayData();
        }

        public void SetCarId(string id)
        {
            _newReplayData.CarId = id;
        }

        public string GetCarId()
        {
            return _platformReplayData != null ? _platformReplayData.CarId : string.Empty;
        }
        
        public float GetTotalTime()
        {
            return _platformReplayData != null ? _platformReplayData.TotalTime : 0;
        }
        
                
        public string GetUserName()
        {
            return _platformReplayData != null ? _platformReplayData.Username : string.Empty;
        }

        public void SetTotalTime(float time)
        {
            _newReplayData.TotalTime = time;
        }

        /// <summary>
        /// With no loaded replay the player counts as the winner; equal times do not count as a
        /// win.
        /// </summary>
        public bool PlayerIsWinner(float playerTime)
        {
            return _platformReplayData == null || playerTime > _platformReplayData.TotalTime;
        }

        public void AddSample(ReplaySample metaData)
        {
            _newReplayData.Sample.Add( metaData);
        }

        public bool ReadNextSample(float time, out ReplaySample sample)
        {
            if (_nextSampleIndex >= _platformReplayData.Sample.Count)
            {
                sample = new ReplaySample();
                return false;
            }

            float timeToLerp = time;
            // Advances until the upper bracket time exceeds the query. Example with samples at
            // times 0, 0.1 and 0.2 and distances 0, 5 and 10, queried at 0.15 on a fresh instance:
            // the bracket steps through (0,0) and (0,0.1), then stops at (0.1,0.2) with the cursor
            // at 3.
            while (timeToLerp >= _nextTime && _nextSampleIndex < _platformReplayData.Sample.Count)
            {
                _previousTime = _nextTime;
                _nextTime = _platformReplayData.Sample[_nextSampleIndex].Time;
                
                _previousDistance = _nextDistance;
                _nextDistance = _platformReplayData.Sample[_nextSampleIndex].Distance;
                
                _previousLateral = _nextLateral;
                _nextLateral = _platformReplayData.Sample[_nextSampleIndex].XOffset;


                // The animation and nitro cursors advance at most one sample per loop pass, and
                // only when that sample's event time has been reached.
                if (time >= _platformReplayData.Sample[_nextAnimationSampleIndex].AnimationState.Time)
                {
                    _nextAnimation = _platformReplayData.Sample[_nextAnimationSampleIndex].AnimationState;
                    _nextAnimationSampleIndex++;
                }

                if (time >= _platformReplayData.Sample[_nextNitroSampleIndex].NitroAnimation.Time)
                {
                    _nextNitro = _platformReplayData.Sample[_nextNitroSampleIndex].NitroAnimation;
                    _nextNitroSampleIndex++;
                }
                
                _nextSampleIndex++;
            }

            // InverseLerp gives 0.5 in the example above, so the distance becomes 7.5. The
            // returned Time is the upper bracket time, not the query time. A query past the last
            // sample clamps to that sample, and the next call returns false.
            float lerp = Mathf.InverseLerp(_previousTime, _nextTime, timeToLerp);
            float nextZ = Mathf.LerpUnclamped(_previousDistance, _nextDistance, lerp);
            float nextX = Mathf.Lerp(_previousLateral, _nextLateral, lerp);
            
            sample = new ReplaySample
            {
                Time = _nextTime, 
                Distance = nextZ, 
                XOffset = nextX,
                AnimationState = _nextAnimation,
                NitroAnimation = _nextNitro
            };
            
            return true;
        }
        
        /// <summary>
        /// Writes the whole recording object graph, every sample included, into a byte array with
        /// BinaryFormatter.
        /// </summary>
        public virtual byte[] Serialize(float maxTime)
        {
            byte[] fileBytes;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(memoryStream, _newReplayData);
                fileBytes = memoryStream.ToArray();
                memoryStream.Close();
            }

            return fileBytes;
        }
        
        /// <summary>
        /// Replaces the loaded replay but leaves the playback cursors where they are. A binder
        /// rejection or malformed data throws instead of returning false.
        /// </summary>
        public virtual bool Deserialize(byte[] data, float maxTime)
        {
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                BinaryFormatter bf = new BinaryFormatter { Binder = new ReplayDataBinder() };
                _platformReplayData = (ReplayData) bf.Deserialize(memoryStream);
                memoryStream.Close();
            }

            return true;
        }

        /// <summary>
        /// Same decoding as Deserialize, but it returns the object without touching any instance,
        /// so callers can read fields such as TotalTime.
        /// </summary>
        public static ReplayData GetDeserialize(byte[] data)
        {
            ReplayData replayData;
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                BinaryFormatter bf = new BinaryFormatter { Binder = new ReplayDataBinder() };
                replayData = (ReplayData) bf.Deserialize(memoryStream);
                memoryStream.Close();
            }

            return replayData;
        }

        /// <summary>
        /// Allows primitives, enums, strings, decimals, arrays and Lists of allowed types, and
        /// otherwise only ReplayData, ReplaySample and EventTimeStamp.
        /// </summary>
        private sealed class ReplayDataBinder : SerializationBinder
        {
            /// <summary>
            /// Type.GetType yields null for unknown names, and those are refused just like
            /// disallowed ones.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException($"Unexpected type in replay data: {typeName}");
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
                {
                    return true;
                }

                // The List check runs before the assembly check because List itself lives outside
                // the replay assembly; only its element type is judged.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsAllowed(type.GetGenericArguments()[0]);
                }

                // Any other type must come from the assembly that holds ReplayData.
                if (type.Assembly != typeof(ReplayData).Assembly)
                {
                    return false;
                }

                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                }

                return type == typeof(ReplayData) || type == typeof(ReplaySample) || type == typeof(EventTimeStamp);
            }
        }
    }
}
