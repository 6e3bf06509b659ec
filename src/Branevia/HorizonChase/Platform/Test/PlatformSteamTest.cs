/*
 * Wires ten UI buttons to platform account and leaderboard requests and logs every asynchronous
 * reply. Awake adds the click listeners, each handler calls a provider on PlatformServices with a
 * private callback, and each callback writes to the public fields only when its result flag is
 * true. Later requests read those fields: the avatar, name and replay requests send PlayerID, the
 * players' leaderboard sends FriendListID, and the replay request sends ReplayID. Until the
 * player-ID request succeeds, those buttons send whatever PlayerID the inspector holds. OnDestroy
 * shuts the platform manager down.
 */
using UnityEngine;
using Branevia.HorizonChase.Platform.Interfaces;
using UnityEngine.UI;

namespace Branevia.HorizonChase.Platform.Test
{
    public class PlatformSteamTest : MonoBehaviour
    {
        /// <summary>
        /// Set by OnPlayerIDReceived on success, and matched against leaderboard entries to choose
        /// ReplayID.
        /// </summary>
        public ulong PlayerID;
        /// <summary>
        /// Copied from the UgcHandle of the entry whose PlayerID matches, in the around-player or
        /// players' leaderboard callbacks.
        /// </summary>
        public ulong ReplayID;
        public string PlayerName;
        public Texture2D PlayerAvatar;
        /// <summary>
        /// Set by OnFriendListReceived; until that succeeds, RequestLeaderboardOfPlayers sends the
        /// inspector value.
        /// </summary>
        public ulong[] FriendListID;

        /// <summary>
        /// Every button must be assigned, because Awake adds a listener to each one and an
        /// unassigned button throws there, so the registrations after it are skipped.
        /// </summary>
        [Header("Buttons")]
        public Button BtnPlatform_Initialize;
        public Button BtnAccount_RequestCurrentPlayerID;
        public Button BtnAccount_RequestPlayerAvatar;
        public Button BtnAccount_RequestPlayerName;
        public Button BtnAccount_RequestFriendsIdList;
        public Button BtnLeaderboard_RequestLeaderboardEntriesGlobal;
        public Button BtnLeaderboard_RequestLeaderboardEntriesAroundPlayer;
        public Button BtnLeaderboard_RequestLeaderboardOfPlayers;
        public Button BtnLeaderboard_RequestReplay;
        public Button BtnLeaderboard_UploadLeaderboardScoreForPlayer;

        [Header("TestScore")]
        public int YourScoreTest = 1000;

        // Use this for initialization
        public void Awake()
        {
            // Each button is bound to the method with the same suffix, before any click can
            // arrive.
            BtnPlatform_Initialize.onClick.AddListener(Platform_Initialize);
            BtnAccount_RequestCurrentPlayerID.onClick.AddListener(Account_RequestCurrentPlayerID);
            BtnAccount_RequestPlayerAvatar.onClick.AddListener(Account_RequestPlayerAvatar);
            BtnAccount_RequestPlayerName.onClick.AddListener(Account_RequestPlayerName);
            BtnAccount_RequestFriendsIdList.onClick.AddListener(Account_RequestFriendsIdList);
            BtnLeaderboard_RequestLeaderboardEntriesGlobal.onClick.AddListener(Leaderboard_RequestLeaderboardEntriesGlobal);
            BtnLeaderboard_RequestLeaderboardEntriesAroundPlayer.onClick.AddListener(Leaderboard_RequestLeaderboardEntriesAroundPlayer);
            BtnLeaderboard_RequestLeaderboardOfPlayers.onClick.AddListener(Leaderboard_RequestLeaderboardOfPlayers);
            BtnLeaderboard_RequestReplay.onClick.AddListener(Leaderboard_RequestReplay);
            BtnLeaderboard_UploadLeaderboardScoreForPlayer.onClick.AddListener(Leaderboard_UploadLeaderboardScoreForPlayer);
        }

        /// Platform
        public void Platform_Initialize()
        {
            // The other handlers use providers on the same PlatformServices, and nothing here
            // checks that this ran first.
            PlatformServices.PlatformManager.Initialize();
        }

        /// Account methods
        public void Account_RequestCurrentPlayerID()
        {
            // OnPlayerIDReceived stores the ID only when the flag is true.
            PlatformServices.AccountProvider.RequestCurrentPlayerID(OnPlayerIDReceived);
        }

        public void Account_RequestPlayerAvatar()
        {
            // Asks for the medium avatar of the current PlayerID; a successful reply replaces
            // PlayerAvatar.
            PlatformServices.AccountProvider.RequestPlayerAvatar(PlayerID, AvatarSize.MEDIUM, OnPlayerAvatarReceived);
        }

        public void Account_RequestPlayerName()
        {
            PlatformServices.AccountProvider.RequestPlayerName(PlayerID, OnPlayerNameReceived);
        }

        public void Account_RequestFriendsIdList()
        {
            PlatformServices.AccountProvider.RequestFriendsIdList(OnFriendListReceived);
        }

        /// Leaderboard Methods
        public void Leaderboard_RequestLeaderboardEntriesGlobal()
        {
            // Its callback only logs the entries and stores nothing.
            PlatformServices.LeaderboardProvider.RequestLeaderboardEntriesGlobal("leadertime_tokyo_1", 0, 50, OnLeaderboardEntriesGlobalReceived);
        }

        public void Leaderboard_RequestLeaderboardEntriesAroundPlayer()
        {
            // Its callback also looks for PlayerID among the entries and copies that entry's
            // UgcHandle into ReplayID.
            PlatformServices.LeaderboardProvider.RequestLeaderboardEntriesAroundPlayer("leadertime_tokyo_1", 5, 5, OnLeaderboardEntriesAroundPlayerReceived);
        }

        public void Leaderboard_RequestLeaderboardOfPlayers()
        {
            // Its callback picks ReplayID in the same way as the around-player callback.
            PlatformServices.LeaderboardProvider.RequestLeaderboardOfPlayers("leadertime_tokyo_1", FriendListID, OnLeaderboardOfPlayersReceived);
        }

        public void Leaderboard_RequestReplay()
        {
            // Needs PlayerID plus a ReplayID from an earlier leaderboard callback; the callback
            // logs only the replay data length.
            PlatformServices.LeaderboardProvider.RequestLeaderboardReplayForEntry(PlayerID, ReplayID, OnReplayDataReceived);
        }

        public void Leaderboard_UploadLeaderboardScoreForPlayer()
        {
            // Uploads fixed literal values, including a null argument and a six-byte array; the
            // outcome is only logged.
            PlatformServices.LeaderboardProvider.UploadLeaderboardScoreForPlayer("san_francisco_01", 93006465, null, new byte[] { 1, 2, 3, 4, 5, 6 }, OnScoreUploaded);
        }

        public void OnDestroy()
        {
            // Runs when this component is destroyed, whether or not Platform_Initialize was
            // clicked.
            PlatformServices.PlatformManager.Shutdown();
        }

        /// Account Callbacks
        void OnPlayerIDReceived(bool result, ulong playerId)
        {
            // Logs before the check, so failed replies are recorded too.
            Debug.LogFormat("OnPlayerIDReceived: {0}, {1}", result, playerId);

            if (result)
            {
                PlayerID = playerId;
            }
        }

        void OnPlayerAvatarReceived(bool result, ulong playerId, Texture2D texture)
        {
            // Logs only whether a texture came back, not the texture.
            Debug.LogFormat("OnPlayerAvatarReceived: {0}, {1}, {2}", result, playerId, texture != null);
            if (result)
            {
                PlayerAvatar = texture;
            }
        }

        void OnPlayerNameReceived(bool result, ulong playerId, string name)
        {
            Debug.LogFormat("OnPlayerNameReceived: {0}, {1}, {2}", result, playerId, name);
            if (result)
            {
                PlayerName = name;
            }
        }

        void OnFriendListReceived(bool result, ulong[] friendList)
        {
            Debug.LogFormat("OnFriendListReceived: {0}, {1}", result, friendList != null);
            if (result)
            {
                FriendListID = friendList;
            }
        }

        ///Leaderboard Callbacks
        void OnLeaderboardEntriesGlobalReceived(bool result, LeaderboardEntryData[] list)
        {
            if (result)
            {
                // On success list.Length is read directly, so this branch depends on the provider
                // passing a non-null array whenever result is true.
                string output = string.Format("OnLeaderboardEntriesGlobalReceived: {0}, {1}\n", result, list.Length);

                // Adds one line per entry (ID, name, global position, score, UgcHandle), then logs
                // them all in one call.
                foreach (LeaderboardEntryData entry in list)
                {
                    output += string.Format("P: {0} {1} {2} {3} {4}\n", entry.PlayerID, entry.PlayerName, entry.GlobalPosition, entry.Score, entry.UgcHandle);
                }
                Debug.Log(output);
            }
            else
            {
                // On failure it logs only whether a list came back, since the list may be null.
                Debug.LogFormat("OnLeaderboardEntriesGlobalReceived: {0}, {1}", result, list != null);
            }
        }
        void OnLeaderboardEntriesAroundPlayerReceived(bool result, LeaderboardEntryData[] list)
        {
            if (result)
            {
                string output = string.Format("OnLeaderboardEntriesAroundPlayerReceived: {0}, {1}\n", result, list.Length);

                foreach(LeaderboardEntryData entry in list)
                {
                    output += string.Format("P: {0} {1} {2} {3} {4}\n", entry.PlayerID, entry.PlayerName, entry.GlobalPosition, entry.Score, entry.UgcHandle);
                    // If several entries match PlayerID, the last match sets ReplayID.
                    if (entry.PlayerID == PlayerID)
                    {
                        ReplayID = entry.UgcHandle;
                    }
                }
                Debug.Log(output);               
            }
            else
            {
                Debug.LogFormat("OnLeaderboardEntriesAroundPlayerReceived: {0}, {1}", result, list != null);
            }
        }
        void OnLeaderboardOfPlayersReceived(bool result, LeaderboardEntryData[] list)
        {
            if (result)
            {
                string output = string.Format("OnLeaderboardOfPlayersReceived: {0}, {1}\n", result, list.Length);

                foreach (LeaderboardEntryData entry in list)
                {
                    output += string.Format("P: {0} {1} {2} {3} {4}\n", entry.PlayerID, entry.PlayerName, entry.GlobalPosition, entry.Score, entry.UgcHandle);
                    if (entry.PlayerID == PlayerID)
                    {
                        ReplayID = entry.UgcHandle;
                    }
                }
                Debug.Log(output);
            }
            else
            {
                Debug.LogFormat("OnLeaderboardOfPlayersReceived: {0}, {1}", result, list != null);
            }
        }
        void OnReplayDataReceived(bool result, ReplayEntryData replay)
        {
            if (result)
            {
                // Reads replay.Data.Length, so on success both replay and its Data must be
                // non-null.
                Debug.LogFormat("OnReplayDataReceived: {0}, {1}", result, replay.Data.Length);
            }
            else
            {
                // On failure it logs only whether a replay object came back.
                Debug.LogFormat("OnReplayDataReceived: {0}, {1}", result, replay != null);
            }
        }
        void OnScoreUploaded(bool result)
        {
            Debug.LogFormat("OnScoreUploaded: {0}", result);
        }
    }
}
