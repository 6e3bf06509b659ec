/*
 * Holds one leaderboard row with a global position, player ID and name, score, an int array of
 * details, and a UGC handle.
 */
namespace Branevia.HorizonChase.Platform.Interfaces
{
    public struct LeaderboardEntryData
    {
        public int GlobalPosition;
        public ulong PlayerID;
        public string PlayerName;
        public int Score;
        public int[] Details;

        public ulong UgcHandle;
    }

}
