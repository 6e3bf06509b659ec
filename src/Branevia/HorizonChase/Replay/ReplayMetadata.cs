using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Replay.Platform;

namespace Branevia.HorizonChase.Replay
{
    /// <summary>
    /// One leaderboard entry of a track: who drove it, with which car and in what time. The replay
    /// data itself is fetched separately through the platform user. A value: the game copies an
    /// entry, changes the copy and writes it back.
    /// </summary>
    public struct ReplayMetadata
    {
        /// <summary>
        /// 1-based rank; negative means unranked.
        /// </summary>
        public int PositionAtLeaderboard;
        public float TotalTime;
        public string UserName;
        public string CarId;
        public bool IsOnline;
        /// <summary>
        /// Set on the copy of the entry a ghost is racing from, so it is shown apart from the list.
        /// </summary>
        public bool IsCurrentGhost;
        public IInputUser LocalUser;
        public IReplayPlatformUser PlatformUser;

        /// <summary>
        /// An entry for a local player, carrying the time of the race just run when the player took
        /// part in it.
        /// </summary>
        public ReplayMetadata(IInputUser user) : this()
        {
            LocalUser = user;
            UserName = user.Name;
            var playerData = StaticData.CurrentRaceData != null ? StaticData.CurrentRaceData.PlayerData : null;
            var data = playerData != null ? playerData.Find(player => player.User == user) : null;
            if (data != null)
            {
                TotalTime = data.TotalTime;
            }
        }
    }
}
