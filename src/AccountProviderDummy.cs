/*
 * Implements the account provider interface with empty methods: no player ID, avatar, name or
 * friends list is ever fetched, and none of the callbacks passed in is ever invoked.
 */
using System;
using Branevia.HorizonChase.Platform.Interfaces;
using UnityEngine;

public class AccountProviderDummy : IAccountProvider
{
    public void RequestCurrentPlayerID(Action<bool, ulong> OnPlayerIDReceived)
    {
                    
    }

    public void RequestPlayerAvatar(ulong player, AvatarSize size, Action<bool, ulong, Texture2D> OnPlayerAvatarReceived)
    {
                    
    }

    public void RequestPlayerName(ulong player, Action<bool, ulong, string> OnPlayerNameReceived)
    {
                    
    }

    public void RequestFriendsIdList(Action<bool, ulong[]> OnFriendsIdListReceived)
    {
                    
    }
}
