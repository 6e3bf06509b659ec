// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamUtils and SteamApps (Steamworks.NET API): one signed-in user with no friends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUser
    {
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);
        internal const string PersonaName = "Player";

        public static CSteamID GetSteamID() { SteamAPI.Check(); return LocalUser; }
        public static bool BLoggedOn() { SteamAPI.Check(); return SteamAPI.LoggedOn; }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { SteamAPI.Check(); return SteamUser.PersonaName; }
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamAPI.Check();
            return steamIDFriend == SteamUser.LocalUser ? SteamUser.PersonaName : "[unknown]";
        }
        // No nicknames have been set for anyone.
        public static string GetPlayerNickname(CSteamID steamIDPlayer) { SteamAPI.Check(); return null; }
        public static int GetFriendCount(EFriendFlags iFriendFlags) { SteamAPI.Check(); return 0; }
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { SteamAPI.Check(); return new CSteamID(0); }
        // Only the local user has an avatar: handle 1 is the 64 px one, handle 2 the 184 px one; 0 means none.
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { SteamAPI.Check(); return steamIDFriend == SteamUser.LocalUser ? 1 : 0; }
        public static int GetLargeFriendAvatar(CSteamID steamIDFriend) { SteamAPI.Check(); return steamIDFriend == SteamUser.LocalUser ? 2 : 0; }
        // There is no overlay: the request is logged.
        public static void ActivateGameOverlayToWebPage(string pchURL) { SteamAPI.Check(); Debug.Log("[Steam overlay] web page " + pchURL); }
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { SteamAPI.Check(); Debug.Log("[Steam overlay] store page of app " + nAppID.m_AppId); }
    }

    public static class SteamUtils
    {
        // The avatar images are blank (all bytes zero).
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            SteamAPI.Check();
            int side = iImage == 1 ? 64 : iImage == 2 ? 184 : 0;
            if (side == 0 || pubDest == null || nDestBufferSize < side * side * 4 || pubDest.Length < side * side * 4) return false;
            Array.Clear(pubDest, 0, side * side * 4);
            return true;
        }
    }

    public static class SteamApps
    {
        static readonly HashSet<uint> _ownedDlc = new HashSet<uint>();

        // No DLC is owned unless a test grants it with StandInSetDlcOwned.
        public static bool BIsDlcInstalled(AppId_t appID) { SteamAPI.Check(); return _ownedDlc.Contains(appID.m_AppId); }

        // Test hook: marks a DLC as owned and installed (or not) for this session.
        public static void StandInSetDlcOwned(AppId_t appID, bool owned)
        {
            if (owned) _ownedDlc.Add(appID.m_AppId); else _ownedDlc.Remove(appID.m_AppId);
        }
    }
}
