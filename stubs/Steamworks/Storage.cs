// Stand-in for Steamworks.NET's SteamUserStats and SteamRemoteStorage (Steamworks.NET API): stats, leaderboards and files kept under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
    // What the Steam servers would keep for the local user: stored stats, achievements and leaderboards.
    internal sealed class SteamStore
    {
        internal sealed class Entry { public ulong User; public int Score; public int[] Details; public ulong Ugc = ulong.MaxValue; }
        internal sealed class Board { public string Name; public ELeaderboardSortMethod Sort; public List<Entry> Entries = new List<Entry>(); }

        public Dictionary<string, int> IntStats = new Dictionary<string, int>();
        public Dictionary<string, float> FloatStats = new Dictionary<string, float>();
        public List<string> Achievements = new List<string>();
        public List<Board> Boards = new List<Board>();

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
        static string _dataPath;
        static SteamStore _store;

        internal static string Dir(string name)
        {
            return Path.Combine(Application.persistentDataPath, name);
        }

        // Reloaded whenever persistentDataPath changes.
        internal static SteamStore Current
        {
            get
            {
                string path = Dir("steam_store.json");
                if (path == _dataPath) return _store;
                _dataPath = path;
                _store = File.Exists(path) ? JsonSerializer.Deserialize<SteamStore>(File.ReadAllText(path), Options) : new SteamStore();
                SteamUserStats.Reload(_store);
                return _store;
            }
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_dataPath));
            File.WriteAllText(_dataPath, JsonSerializer.Serialize(this, Options));
        }

        // Rank order: the better score first, ties in the order the scores were set.
        internal static List<Entry> Ranked(Board board)
        {
            return (board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
                ? board.Entries.OrderBy(e => e.Score) : board.Entries.OrderByDescending(e => e.Score)).ToList();
        }
    }

    public static class SteamUserStats
    {
        // Changes stay in memory until StoreStats, as with Steam.
        static Dictionary<string, int> _ints;
        static Dictionary<string, float> _floats;
        static HashSet<string> _achievements;
        static readonly Dictionary<ulong, KeyValuePair<int, SteamStore.Entry>[]> _downloads = new Dictionary<ulong, KeyValuePair<int, SteamStore.Entry>[]>();

        internal static void Reload(SteamStore store)
        {
            _ints = new Dictionary<string, int>(store.IntStats);
            _floats = new Dictionary<string, float>(store.FloatStats);
            _achievements = new HashSet<string>(store.Achievements);
        }

        static SteamStore Store() { SteamAPI.Check(); return SteamStore.Current; }

        /// <summary>
        /// Answers from the stats as loaded even without a prior RequestCurrentStats, unlike Steam,
        /// where reading a stat fails until the current stats have been received.
        /// </summary>
        public static bool GetStat(string pchName, out int pData) { Store(); return _ints.TryGetValue(pchName, out pData); }
        /// <summary>
        /// Any name is accepted and later stored, unlike Steam, which returns false for a stat or
        /// achievement not defined for the app.
        /// </summary>
        public static bool SetStat(string pchName, int nData) { Store(); _ints[pchName] = nData; return true; }
        public static bool SetStat(string pchName, float fData) { Store(); _floats[pchName] = fData; return true; }
        public static bool SetAchievement(string pchName) { Store(); _achievements.Add(pchName); return true; }

        /// <summary>
        /// Writes the file at once and posts no UserStatsStored_t, unlike Steam, which stores
        /// asynchronously and reports the outcome through that callback.
        /// </summary>
        public static bool StoreStats()
        {
            var store = Store();
            store.IntStats = new Dictionary<string, int>(_ints);
            store.FloatStats = new Dictionary<string, float>(_floats);
            store.Achievements = _achievements.ToList();
            store.Save();
            return true;
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            var store = Store();
            int index = store.Boards.FindIndex(b => b.Name == pchLeaderboardName);
            if (index < 0)
            {
                store.Boards.Add(new SteamStore.Board { Name = pchLeaderboardName, Sort = eLeaderboardSortMethod });
                store.Save();
                index = store.Boards.Count - 1;
            }
            return SteamAPI.Post(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)index + 1 } });
        }

        static SteamStore.Board Board(SteamLeaderboard_t handle)
        {
            var boards = Store().Boards;
            ulong i = handle.m_SteamLeaderboard;
            return i >= 1 && i <= (ulong)boards.Count ? boards[(int)i - 1] : null;
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var board = Board(hSteamLeaderboard);
            if (board == null) return default;
            ulong user = SteamUser.LocalUser.m_SteamID;
            var old = board.Entries.Find(e => e.User == user);
            bool better = old == null || (board.Sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? nScore < old.Score : nScore > old.Score);
            bool changed = eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate ? old == null || nScore != old.Score : better;
            if (changed)
            {
                board.Entries.Remove(old);
                var details = new int[Math.Max(0, Math.Min(cScoreDetailsCount, 64))];
                if (pScoreDetails != null) Array.Copy(pScoreDetails, details, Math.Min(details.Length, pScoreDetails.Length));
                board.Entries.Add(new SteamStore.Entry { User = user, Score = nScore, Details = details, Ugc = old != null ? old.Ugc : ulong.MaxValue });
                SteamStore.Current.Save();
            }
            return SteamAPI.Post(new LeaderboardScoreUploaded_t { m_bScoreChanged = (byte)(changed ? 1 : 0) });
        }

        public static SteamAPICall_t AttachLeaderboardUGC(SteamLeaderboard_t hSteamLeaderboard, UGCHandle_t hUGC)
        {
            var board = Board(hSteamLeaderboard);
            if (board == null) return default;
            var entry = board.Entries.Find(e => e.User == SteamUser.LocalUser.m_SteamID);
            if (entry != null)
            {
                entry.Ugc = hUGC.m_UGCHandle;
                SteamStore.Current.Save();
            }
            return SteamAPI.Post(new LeaderboardUGCSet_t { m_eResult = entry != null ? EResult.k_EResultOK : EResult.k_EResultFail });
        }

        // Global: ranks nRangeStart..nRangeEnd (from 1). GlobalAroundUser: offsets from the user's rank, the window
        // shifted to stay inside the board; nothing when the user has no entry. Friends: the user's entry (no friends).
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var board = Board(hSteamLeaderboard);
            if (board == null) return default;
            var ranked = SteamStore.Ranked(board);
            int from = 0, to = -1;
            int own = ranked.FindIndex(e => e.User == SteamUser.LocalUser.m_SteamID);
            switch (eLeaderboardDataRequest)
            {
                case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
                    from = Math.Max(nRangeStart, 1) - 1;
                    to = Math.Min(nRangeEnd, ranked.Count) - 1;
                    break;
                case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
                    if (own < 0) break;
                    from = own + nRangeStart;
                    to = own + nRangeEnd;
                    if (from < 0) { to -= from; from = 0; }
                    if (to >= ranked.Count) { from = Math.Max(0, from - (to - ranked.Count + 1)); to = ranked.Count - 1; }
                    break;
                case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
                    from = to = own;
                    break;
            }
            return Downloaded(hSteamLeaderboard, ranked, i => i >= from && i <= to);
        }

        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            var board = Board(hSteamLeaderboard);
            if (board == null) return default;
            var users = new HashSet<ulong>(prgUsers.Take(cUsers).Select(u => u.m_SteamID));
            var ranked = SteamStore.Ranked(board);
            return Downloaded(hSteamLeaderboard, ranked, i => users.Contains(ranked[i].User));
        }

        static SteamAPICall_t Downloaded(SteamLeaderboard_t board, List<SteamStore.Entry> ranked, Func<int, bool> include)
        {
            var rows = Enumerable.Range(0, ranked.Count).Where(include).Select(i => new KeyValuePair<int, SteamStore.Entry>(i + 1, ranked[i])).ToArray();
            ulong handle = (ulong)_downloads.Count + 1;
            _downloads[handle] = rows;
            return SteamAPI.Post(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboard = board,
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = handle },
                m_cEntryCount = rows.Length
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            SteamAPI.Check();
            pLeaderboardEntry = default;
            KeyValuePair<int, SteamStore.Entry>[] rows;
            if (!_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out rows) || index < 0 || index >= rows.Length) return false;
            var entry = rows[index].Value;
            pLeaderboardEntry = new LeaderboardEntry_t
            {
                m_steamIDUser = new CSteamID(entry.User), m_nGlobalRank = rows[index].Key, m_nScore = entry.Score,
                m_cDetails = entry.Details.Length, m_hUGC = new UGCHandle_t { m_UGCHandle = entry.Ugc }
            };
            if (pDetails != null) Array.Copy(entry.Details, pDetails, Math.Min(entry.Details.Length, Math.Min(cDetailsMax, pDetails.Length)));
            return true;
        }
    }

    // Cloud files live in persistentDataPath/steam_remote/, shared copies (UGC) in persistentDataPath/steam_ugc/<handle>.
    public static class SteamRemoteStorage
    {
        static bool _cloudEnabledForApp = true;
        static readonly HashSet<ulong> _downloadedUgc = new HashSet<ulong>();

        static string FilePath(string name) { SteamAPI.Check(); return Path.Combine(SteamStore.Dir("steam_remote"), name); }
        static string UgcPath(ulong handle) { return Path.Combine(SteamStore.Dir("steam_ugc"), handle.ToString()); }

        /// <summary>
        /// Always true here, unlike Steam, where this follows the user's cloud setting for the
        /// account.
        /// </summary>
        public static bool IsCloudEnabledForAccount() { SteamAPI.Check(); return true; }
        public static bool IsCloudEnabledForApp() { SteamAPI.Check(); return _cloudEnabledForApp; }
        public static void SetCloudEnabledForApp(bool bEnabled) { SteamAPI.Check(); _cloudEnabledForApp = bEnabled; }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string path = FilePath(pchFile);
            if (pvData == null || cubData < 0 || cubData > pvData.Length) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path)) stream.Write(pvData, 0, cubData);
            return true;
        }

        public static bool FileExists(string pchFile) { return File.Exists(FilePath(pchFile)); }

        public static bool FileDelete(string pchFile)
        {
            string path = FilePath(pchFile);
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }

        // Forgetting only stops cloud syncing of the file, which this stand-in does not model.
        public static bool FileForget(string pchFile) { return File.Exists(FilePath(pchFile)); }

        public static SteamAPICall_t FileShare(string pchFile)
        {
            string path = FilePath(pchFile);
            var result = new RemoteStorageFileShareResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = new UGCHandle_t { m_UGCHandle = ulong.MaxValue } };
            if (File.Exists(path))
            {
                string dir = SteamStore.Dir("steam_ugc");
                Directory.CreateDirectory(dir);
                ulong handle = Directory.GetFiles(dir).Select(f => { ulong h; return ulong.TryParse(Path.GetFileName(f), out h) ? h : 0; }).DefaultIfEmpty(0UL).Max() + 1;
                File.Copy(path, UgcPath(handle));
                result.m_eResult = EResult.k_EResultOK;
                result.m_hFile.m_UGCHandle = handle;
            }
            return SteamAPI.Post(result);
        }

        public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
        {
            SteamAPI.Check();
            string path = UgcPath(hContent.m_UGCHandle);
            bool found = File.Exists(path);
            if (found) _downloadedUgc.Add(hContent.m_UGCHandle);
            return SteamAPI.Post(new RemoteStorageDownloadUGCResult_t
            {
                m_eResult = found ? EResult.k_EResultOK : EResult.k_EResultFileNotFound, m_hFile = hContent,
                m_nSizeInBytes = found ? (int)new FileInfo(path).Length : 0
            });
        }

        // Reads a downloaded file; k_EUGCRead_Close releases it afterwards.
        public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
        {
            SteamAPI.Check();
            if (!_downloadedUgc.Contains(hContent.m_UGCHandle)) return 0;
            byte[] content = File.ReadAllBytes(UgcPath(hContent.m_UGCHandle));
            int count = (int)Math.Max(0, Math.Min(Math.Min(cubDataToRead, pvData.Length), content.Length - (long)cOffset));
            Array.Copy(content, (long)cOffset, pvData, 0, count);
            if (eAction == EUGCReadAction.k_EUGCRead_Close) _downloadedUgc.Remove(hContent.m_UGCHandle);
            return count;
        }
    }
}
