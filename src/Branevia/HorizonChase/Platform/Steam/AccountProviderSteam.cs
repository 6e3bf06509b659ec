/*
 * Fetches the local Steam ID, friend IDs, player names and avatar textures. Names and avatars are
 * requested through coroutines on EventProxy that poll Steam with retries. Results reach the
 * caller only through the passed callbacks, each invoked once with a success flag. Successful
 * names and avatars are stored in per-player dictionaries, so later requests for the same player
 * and size return without querying Steam again. Avatars are read as RGBA bytes into reused
 * buffers, flipped row by row, and loaded into a new Texture2D.
 */
using System.Collections;
using Branevia.HorizonChase.Platform.Interfaces;
using Branevia.HorizonChase.Input.Platform.Pc;
using Steamworks;
using System;
using UnityEngine;
using Branevia.Util;

namespace Branevia.HorizonChase.Platform.Steam
{
    public class AccountProviderSteam : BaseProviderSteam, IAccountProvider
    {
        /// <summary>
        /// Up to 25 attempts about 0.2 seconds apart, so a name or avatar that never arrives fails
        /// after roughly five seconds.
        /// </summary>
        private const int Retries = 25;
        private const float TimeBetweenRetries = .2f;

        /// <summary>
        /// Side lengths in pixels of Steam's medium and large avatars.
        /// </summary>
        private const int _imageSizeSmall = 64;
        private const int _imageSizeLarge = 184;

        /// <summary>
        /// Four bytes per pixel: 64*64*4 = 16384 bytes for small and 184*184*4 = 135424 for large.
        /// The temp buffer is large-sized so it fits either avatar before its rows are flipped.
        /// </summary>
        private byte[] _imageBufferSmall = new byte[_imageSizeSmall * _imageSizeSmall * 4];
        private byte[] _imageBufferLarge = new byte[_imageSizeLarge * _imageSizeLarge * 4];
        private byte[] _imageBufferTemp = new byte[_imageSizeLarge * _imageSizeLarge * 4];

        public AccountProviderSteam(IPlatformManager manager) : base(manager)
        {
        }

        #region Local Cache

        /// <summary>
        /// Separate caches for the two avatar sizes and for names, keyed by 64-bit Steam ID. The
        /// first value stored for a player stays.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<ulong, Texture2D> _userImageCache = new System.Collections.Generic.Dictionary<ulong, Texture2D>();
        readonly System.Collections.Generic.Dictionary<ulong, Texture2D> _userImageCacheLarge = new System.Collections.Generic.Dictionary<ulong, Texture2D>();
        readonly System.Collections.Generic.Dictionary<ulong, string> _userNameCache = new System.Collections.Generic.Dictionary<ulong, string>();

        #endregion

        /// <summary>
        /// Runs synchronously. It reports false with ID 0 when the platform manager is not
        /// initialized, and otherwise reports true with the local user's Steam ID.
        /// </summary>
        public void RequestCurrentPlayerID(Action<bool, ulong> OnPlayerIDReceived)
        {
            if (IsNotInitialized)
            {
                PcInputPlatform.Log("Not Initialized");
                OnPlayerIDReceived(false, 0);
                return;
            }

            OnPlayerIDReceived(true, SteamUser.GetSteamID().m_SteamID);
        }


        public void RequestPlayerAvatar(ulong player, AvatarSize size, Action<bool, ulong, Texture2D> onPlayerAvatarReceived)
        {
            EventProxy.StartCoroutine(InternalRequestPlayerAvatar(player, size, onPlayerAvatarReceived));
        }

        private IEnumerator InternalRequestPlayerAvatar(ulong player, AvatarSize size, Action<bool, ulong, Texture2D> onPlayerAvatarReceived)
        {
            // A player ID of 0 fails at once without touching Steam or the cache.
            if (player <= 0)
            {
                onPlayerAvatarReceived(false, player, null);
                yield break;
            }

            // Staggers requests started in the same frame with a random delay between 0 and 0.2
            // seconds before the cache lookup and the first Steam query.
            yield return new WaitForSeconds(UnityEngine.Random.value * TimeBetweenRetries);

            var imageCache = size == AvatarSize.MEDIUM ? _userImageCache : _userImageCacheLarge;
            if (imageCache.ContainsKey(player))
            {
                PcInputPlatform.Log("Got image from CACHE: " + player);
                onPlayerAvatarReceived(true, player, imageCache[player]);
                yield break;
            }

            for (var i = 0; i < Retries; i++)
            {
                var steamId = new CSteamID(player);
                // AvatarSize.MEDIUM picks the medium avatar, which is stored in the 64 pixel
                // buffers. LARGE picks the large one at 184 pixels.
                var img = size == AvatarSize.MEDIUM ? SteamFriends.GetMediumFriendAvatar(steamId) : SteamFriends.GetLargeFriendAvatar(steamId);
                // A handle of 0 means no avatar is available yet. That case counts as a failed
                // attempt and waits for the next retry.
                if (img > 0)
                {
                    var imgSize = size == AvatarSize.MEDIUM ? _imageSizeSmall : _imageSizeLarge;
                    var imgBuffer = size == AvatarSize.MEDIUM ? _imageBufferSmall : _imageBufferLarge;

                    // Nothing yields from here until the texture is loaded, so another running
                    // avatar coroutine cannot overwrite the shared buffers midway.
                    if (SteamUtils.GetImageRGBA(img, _imageBufferTemp, imgBuffer.Length))
                    {
                        // Row x of the temp buffer lands at row imgSize-x-1. For the 64 pixel
                        // avatar, row 0 (offset 0) goes to offset 63*64*4 = 16128, which gives
                        // Unity its bottom-up row order.
                        for (int x = 0; x < imgSize; x++)
                        {
                            //for some reason unity rows need to be reversed.
                            Buffer.BlockCopy(_imageBufferTemp, x * imgSize * 4, imgBuffer, (imgSize - x - 1) * imgSize * 4, imgSize * 4);
                        }

                        var playerImage = new Texture2D(imgSize, imgSize, TextureFormat.RGBA32, false);
                        playerImage.LoadRawTextureData(imgBuffer);
                        playerImage.Apply();

                        // Two requests for the same player can both miss the cache during their
                        // waits. This check keeps the second Add from throwing on a duplicate key.
                        if (!imageCache.ContainsKey(player))
                        {
                            imageCache.Add(player, playerImage);
                        }

                        onPlayerAvatarReceived(true, player, playerImage);
                        yield break;
                    }
                }

                PcInputPlatform.Log("FALIED to aquire IMAGE for: " + player + "Trying again in: " + TimeBetweenRetries);

                // Adds up frame time until 0.2 seconds pass, which is about 12 frames at 60 frames
                // per second.
                float attemptTimer = 0;

                while (attemptTimer < TimeBetweenRetries)
                {
                    attemptTimer += Time.deltaTime;
                    yield return null;
                }
            }

            // Reached only after all 25 attempts fail.
            onPlayerAvatarReceived(false, player, null);
        }

        public void RequestPlayerName(ulong player, Action<bool, ulong, string> onPlayerNameReceived)
        {
            EventProxy.StartCoroutine(InternalRequestPlayerName(player, onPlayerNameReceived));
        }

        /// <summary>
        /// Unlike the avatar path, the cache is checked before the random delay, so cached names
        /// return in the same frame.
        /// </summary>
        public IEnumerator InternalRequestPlayerName(ulong player, Action<bool, ulong, string> onPlayerNameReceived)
        {
            if (player <= 0)
            {
                onPlayerNameReceived(false, player, null);
                yield break;
            }

            if (_userNameCache.ContainsKey(player))
            {
                onPlayerNameReceived(true, player, _userNameCache[player]);
                yield break;
            }

            yield return new WaitForSeconds(UnityEngine.Random.value * TimeBetweenRetries);

            for (var i = 0; i < Retries; i++)
            {
                string receivedName;
                // The local player's own name comes from the persona name. Other players get the
                // nickname set by the local user, or their persona name when no nickname is set.
                if (SteamUser.GetSteamID().m_SteamID == player)
                {
                    receivedName = SteamFriends.GetPersonaName();
                }
                else
                {
                    receivedName = SteamFriends.GetPlayerNickname(new CSteamID(player));
                    if (string.IsNullOrEmpty(receivedName))
                    {
                        receivedName = SteamFriends.GetFriendPersonaName(new CSteamID(player));
                    }
                }


                // A null or empty name counts as not yet available and is retried.
                if (!string.IsNullOrEmpty(receivedName))
                {
                    if (!_userNameCache.ContainsKey(player))
                    {
                        _userNameCache.Add(player, receivedName);
                    }

                    onPlayerNameReceived(true, player, receivedName);
                    yield break;
                }

                PcInputPlatform.Log("FALIED to aquire NAME for: " + player + "Trying again in: " + TimeBetweenRetries);

                float attemptTimer = 0;

                while (attemptTimer < TimeBetweenRetries)
                {
                    attemptTimer += Time.deltaTime;
                    yield return null;
                }
            }

            onPlayerNameReceived(false, player, null);
        }

        /// <summary>
        /// Runs synchronously. A negative count from Steam is reported as failure, while zero
        /// friends gives true with an empty array.
        /// </summary>
        public void RequestFriendsIdList(Action<bool, ulong[]> OnFriendsIdListReceived)
        {
            if (IsNotInitialized)
            {
                OnFriendsIdListReceived(false, null);
                return;
            }

            var friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            if (friendCount < 0)
            {
                OnFriendsIdListReceived(false, null);
                return;
            }

            var steamIdList = new ulong[friendCount];
            for (int i = 0; i < steamIdList.Length; i++)
            {
                // Uses the same immediate-friends flag as the count, so indexes 0 to count-1 line
                // up.
                steamIdList[i] = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate).m_SteamID;
            }

            OnFriendsIdListReceived(true, steamIdList);
        }

        /// <summary>
        /// Asks Steam directly without checking the manager's initialized state.
        /// </summary>
        public bool IsOnline()
        {
            return SteamUser.BLoggedOn();
        }
    }
}
