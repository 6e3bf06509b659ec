/*
 * Every request gets a new CompressedReplaySerializer, typed as the strategy interface.
 */
namespace Branevia.HorizonChase.Replay.Serializer
{
    public static class ReplaySerializerFactory
    {
        public static IReplaySerializationStrategy GetSerializer()
        {
            return new CompressedReplaySerializer();
        }
    }
}
