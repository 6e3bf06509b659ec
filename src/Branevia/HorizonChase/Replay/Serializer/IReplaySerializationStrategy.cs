/*
 * Samples go in through AddSample and become bytes through Serialize; Deserialize loads bytes
 * back, and ReadNextSample reads samples for a given time.
 */
namespace Branevia.HorizonChase.Replay.Serializer
{
    public interface IReplaySerializationStrategy
    {
        void AddSample(ReplaySample metaData);
        bool ReadNextSample(float time, out ReplaySample sample);

        byte[] Serialize(float maxTime);
        bool Deserialize(byte[] data, float maxTime);
    }

}
