/*
 * Asks the platform, through callbacks, for the current player's id, a player's avatar, a name or
 * the friends list. Each callback receives a bool first, then the ids or data asked for.
 */
using UnityEngine;
using System;

namespace Branevia.HorizonChase.Platform.Interfaces
{
    public interface IAccountProvider
    {
        void RequestCurrentPlayerID ( Action<bool, ulong> OnPlayerIDReceived );
        void RequestPlayerAvatar ( ulong player, AvatarSize size, Action<bool, ulong, Texture2D> OnPlayerAvatarReceived );
        void RequestPlayerName ( ulong player, Action<bool, ulong, string> OnPlayerNameReceived );
        void RequestFriendsIdList ( Action<bool, ulong[]> OnFriendsIdListReceived );
    }
}
