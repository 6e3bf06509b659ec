/*
 * Saves and loads a UserProfile as UTF-8 JSON through the PC input platform. Loading reads the
 * file named by _profileFileName and strips or rewrites a few fixed substrings. It then parses
 * with LitJson under the invariant culture. If that parse fails, the bytes go through
 * PcInputPlatform.Encode and are parsed once more, and a second failure yields a new profile.
 * Saving serializes the profile, logs a preview, and hands the bytes to the platform under a name
 * that carries the current Unix time in seconds.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform;
using Branevia.HorizonChase.Input.Platform.Pc;
using UnityEngine;

/// <summary>
/// Steam save data provider class for handling the profile saving and loading.
/// </summary>
public class SteamPersistenceProvider : IUserProfilePersistenceProvider
{
    /// <summary>
    /// Loading passes this name unchanged, while saving appends the epoch seconds between two '!'
    /// characters.
    /// </summary>
    const string _profileFileName = "userprofile";

    public SteamPersistenceProvider()
    {
    }

    public void Load(System.Action<UserProfile> p_profileLoadedCallback)
    {
        UserProfile profile = LoadSynchronous();

        // The profile is already loaded, so the callback runs before Load returns.
        p_profileLoadedCallback.SafeCall(profile);
    }

    public void Save(UserProfile p_profile, System.Action<UserProfile> p_profileStoredCallback)
    {
        SaveProfileForUser(InputHandler.Instance.Platform.DefaultUser, p_profile);
        // Runs right after SaveData is called, before the platform reports a result, and gets the
        // same profile instance.
        p_profileStoredCallback.SafeCall(p_profile);
    }

    public void ResetData()
    {
        Log("Reset Data not implemented");
    }

    public UserProfile LoadSynchronous()
    {
        return LoadProfileForUserSynchronous(InputHandler.Instance.Platform.DefaultUser);
    }

    /// <summary>
    /// Returns false for null or empty bytes, for an empty decoded string, or when LitJson throws;
    /// unlike loading, it makes no Encode retry.
    /// </summary>
    public static bool IsSaveDataValid(byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return false;
        }

        var jsonString = System.Text.Encoding.UTF8.GetString(data);
        if (!string.IsNullOrEmpty(jsonString))
        {
            // Every 'Infinity.0' becomes '0', and the VSync key is removed only when a comma
            // follows it.
            jsonString = jsonString.Replace("Infinity.0", "0");
            jsonString = jsonString.Replace("\"VSync\":false,", string.Empty);
            jsonString = jsonString.Replace("\"VSync\":true,", string.Empty);

            try
            {
                // Makes number parsing independent of the system locale; the culture stays set on
                // the thread afterwards.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // The parsed profile is discarded, because only the absence of an exception
                // matters here.
                UserProfile profile = LitJson.JsonMapper.ToObject<UserProfile>(jsonString);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    public UserProfile LoadProfileForUserSynchronous(IInputUser user)
    {
        byte[] data = PcInputPlatform.LoadDataSynchronous(user, _profileFileName, true);
        // A null result means no file and returns a new profile, while an empty array reaches the
        // else branch and returns null.
        if (data == null)
        {
            Debug.Log("No Save File Loaded, creating a new");
            return new UserProfile();
        }

        if (data.Length > 0)
        {
            var jsonString = System.Text.Encoding.UTF8.GetString(data);
            if (!string.IsNullOrEmpty(jsonString))
            {
                jsonString = jsonString.Replace("Infinity.0", "0");
                jsonString = jsonString.Replace("\"VSync\":false,", string.Empty);
                jsonString = jsonString.Replace("\"VSync\":true,", string.Empty);

                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    UserProfile profile = LitJson.JsonMapper.ToObject<UserProfile>(jsonString);
                    return profile;
                }
                catch (System.Exception e)
                {
                    try
                    {
                        Debug.LogError(e);
                        Debug.Log("Trying to Decode File");
                        // Second attempt: the same buffer is passed to Encode and then decoded and
                        // cleaned again, so the retry expects Encode to change data in place.
                        PcInputPlatform.Encode(data);
                        jsonString = System.Text.Encoding.UTF8.GetString(data);
                        jsonString = jsonString.Replace("Infinity.0", "0");
                        jsonString = jsonString.Replace("\"VSync\":false,", string.Empty);
                        jsonString = jsonString.Replace("\"VSync\":true,", string.Empty);

                        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                        UserProfile profile = LitJson.JsonMapper.ToObject<UserProfile>(jsonString);
                        return profile;
                    }
                    catch (System.Exception)
                    {
                        // The stored bytes are abandoned for a default profile, and nothing is
                        // written back here.
                        Debug.Log("Looks like the profile is corrupted, starting a new one");
                        UserProfile profile = new UserProfile();
                        return profile;
                    }
                }
            }
        }
        else
        {
            return null;
        }

        // Reached only when the bytes decode to an empty string.
        return null;
    }

    public void LoadProfileForUser(IInputUser user, System.Action<IInputUser, UserProfile> profileLoadedCallback)
    {
        UserProfile profile = LoadProfileForUserSynchronous(user);
        profileLoadedCallback.SafeCall(user, profile);
    }

    public void SaveProfileForUser(IInputUser user, UserProfile profile = null)
    {
        string json = LitJson.JsonMapper.ToJson(profile);

        // An empty JSON result stops the save, so SaveData is never called and nothing else is
        // logged.
        if (string.IsNullOrEmpty(json))
        {
            Debug.Log("Saving Failed, Not able to convert profile to JSON");
            return;
        }

        byte[] data = System.Text.Encoding.UTF8.GetBytes(json);

        if (data.Length == 0)
        {
            Debug.Log("Saving Failed, not able to convert JSON to Bytes");
            return;
        }

        try
        {
            // A failure in this preview, for example Substring throwing on JSON shorter than 100
            // characters, is caught so the save still proceeds.
            Debug.Log("SAVING > json: " + json.Substring(0, 100));

            string bytesString = string.Empty;
            for (int i = 0; i < 100; i++)
            {
                // Stops before the last byte: with 5 bytes it logs indexes 0 to 3, and with more
                // than 100 bytes it logs 0 to 99, with no separators.
                if (i >= data.Length - 1)
                    break;

                bytesString += data[i].ToString();
            }
            Debug.Log("SAVING > bytes: " + bytesString);
        }
        catch (System.Exception e)
        {
            Debug.Log("SaveProfileForUser Try Catch Error: " + e.Message);
        }

        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Whole UTC seconds since the Unix epoch, truncated to int.
        int currentEpochTime = (int)(System.DateTime.UtcNow.ToUniversalTime() - epochStart).TotalSeconds;

        // For a save at second 90 this gives userprofile!90!.
        string persistenceLocation = _profileFileName + "!" + currentEpochTime + "!";
        // The platform reports the result later through this lambda, which only logs it with the
        // user's name.
        InputHandler.Instance.Platform.SaveData(user, persistenceLocation, data, (ESaveDataResult result) =>
        {
            if (result != ESaveDataResult.Success)
            {
                Log("Failed to save Profile " + user.Name);
            }
            else
            {
                Log("Profile Saved: " + user.Name);
            }
        });
    }

    void Log(string log)
    {
        PcInputPlatform.Log(log);
    }
}
