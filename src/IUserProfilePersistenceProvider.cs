/*
 * Loads and saves UserProfile objects, either by callback or synchronously, and also per input
 * user. SaveProfileForUser's profile defaults to null when it is left out.
 */
using Branevia.HorizonChase.Input.Model;
using System;

public interface IUserProfilePersistenceProvider
{
    void Load(Action<UserProfile> p_profileLoadedCallback);
    void Save(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback);

    void ResetData();

    UserProfile LoadSynchronous();

    void LoadProfileForUser(IInputUser user, Action<IInputUser, UserProfile> profileLoadedCallback);
    void SaveProfileForUser(IInputUser user, UserProfile profile = null);
}
