// Stand-in for Steamworks.NET's handle types, enums and callback structs (Steamworks.NET API).
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
        public override bool Equals(object other) { return other is CSteamID o && o.m_SteamID == m_SteamID; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint id) { m_AppId = id; }
    }

    public struct UGCHandle_t { public ulong m_UGCHandle; }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; }
    public struct SteamLeaderboard_t { public ulong m_SteamLeaderboard; }
    public struct SteamLeaderboardEntries_t { public ulong m_SteamLeaderboardEntries; }

    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }
    public enum EFriendFlags { k_EFriendFlagImmediate = 0x04 }
    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None = 0 }
    public enum EUGCReadAction { k_EUGCRead_Close = 2 }
    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2, k_ELeaderboardDataRequestUsers = 3
    }
    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }
    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeTimeMilliSeconds = 3 }
    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
        public UGCHandle_t m_hUGC;
    }

    public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; }
    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }
    /// <summary>
    /// Holds only m_bScoreChanged, while Steam's struct also carries m_bSuccess, the score and the
    /// new and previous global ranks.
    /// </summary>
    public struct LeaderboardScoreUploaded_t { public byte m_bScoreChanged; }
    public struct LeaderboardUGCSet_t { public EResult m_eResult; }
    public struct RemoteStorageFileShareResult_t { public EResult m_eResult; public UGCHandle_t m_hFile; }
    public struct RemoteStorageDownloadUGCResult_t { public EResult m_eResult; public UGCHandle_t m_hFile; public int m_nSizeInBytes; }
    public struct SteamServersConnected_t { }
    public struct SteamServersDisconnected_t { }
    public struct SteamServerConnectFailure_t { }
}
