/*
 * Creates the platform manager and the account and leaderboard providers lazily on first access,
 * then caches each. Both providers are built from the PlatformManager property, so the manager is
 * created before either of them.
 */
using Branevia.HorizonChase.Platform.Steam;
using UnityEngine;

namespace Branevia.HorizonChase.Platform.Interfaces
{
    /// <summary>
    /// Replay payload with its player and UGC handle, as returned through
    /// RequestLeaderboardReplayForEntry's callback.
    /// </summary>
    public class ReplayEntryData
    {
        public ulong PlayerID;
        public ulong UgcHandle;
        public byte[] Data;
    }

    public static class PlatformServices
    {
        private static IPlatformManager _platformManager = null; 
		public static IPlatformManager PlatformManager
		{
			get
			{
			    if (_platformManager == null)
			    {
					_platformManager = new PlatformManagerSteam();
			    }
				return _platformManager;
			}
		}

	    private static IAccountProvider _accountProvider;
		public static IAccountProvider AccountProvider
		{
			get
			{
				if (_accountProvider == null)
				{
					_accountProvider = new AccountProviderSteam(PlatformManager);
				}
				return _accountProvider;
			}
		}

	    private static ILeaderboardProvider _leaderboardProvider;
        public static ILeaderboardProvider LeaderboardProvider
		{
			get
			{
				if (_leaderboardProvider == null)
				{
					_leaderboardProvider = new LeaderboardProviderSteam(PlatformManager);
				}
				return _leaderboardProvider;
			}
		}
    }
}
