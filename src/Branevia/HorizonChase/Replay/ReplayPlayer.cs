using Branevia.HorizonChase.Replay.Serializer;
using UnityEngine;

namespace Branevia.HorizonChase.Replay
{
    /// <summary>
    /// Plays one recorded run back: reads the ghost's sample for a race time. Made with
    /// ScriptableObject.CreateInstance.
    /// </summary>
    public class ReplayPlayer : IReplayPlayer
    {
        private IReplaySerializationStrategy _serializer;

        /// <summary>
        /// The run's finish time; reads past it stay at the finish.
        /// </summary>
        public float TotalTime { get; private set; }

        /// <summary>
        /// totalTime must be the time the data was serialized with. False for missing or unreadable
        /// data.
        /// </summary>
        public bool Load(byte[] data, float totalTime)
        {
            TotalTime = totalTime;
            _serializer = ReplaySerializerFactory.GetSerializer();
            return data != null && data.Length > 0 && _serializer.Deserialize(data, totalTime);
        }

        /// <summary>
        /// Times must not go backwards between calls.
        /// </summary>
        public ReplaySample GetSample(float time)
        {
            ReplaySample sample;
            _serializer.ReadNextSample(Mathf.Min(time, TotalTime), out sample);
            return sample;
        }
    }
}
