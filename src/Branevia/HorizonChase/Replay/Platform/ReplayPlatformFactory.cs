/*
 * Builds the combined replay platform with only the Steam platform added, so every save, read and
 * query goes to it alone.
 */
using System.Collections.Generic;

namespace Branevia.HorizonChase.Replay.Platform
{
    public static class ReplayPlatformFactory
    {
        public static CombinedReplayPlatform GetCombinedPlatform()
        {
            List<IReplayPlatform> platforms = new List<IReplayPlatform>();
            platforms.Add(new SteamReplayPlatform());
            return new CombinedReplayPlatform(platforms.ToArray());
        }
    }
}
