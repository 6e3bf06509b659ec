/*
 * Wraps a leaderboard id string as the Steam platform's replay entry key.
 */
using Branevia.HorizonChase.Input;
using Steamworks;

namespace Branevia.HorizonChase.Replay.Platform
{
	struct SteamReplayPlatformEntryKey : IReplayPlatformEntryKey
	{
		public string LeaderboardId;

		public SteamReplayPlatformEntryKey(string id)
		{
			LeaderboardId = id;
		}
	}
}
