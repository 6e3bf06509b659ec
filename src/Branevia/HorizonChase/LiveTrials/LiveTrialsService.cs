/*
 * Downloads the current Live Trials season, parses it and fetches its banner and race images,
 * publishing the outcome through static properties. TriggerSeasonDataDownload starts
 * SeasonDataDownloadRoutine on EventProxy. That routine waits for localization and gets the season
 * text through SeasonFileDownloadRoutine. It parses the text with
 * LiveTrialsUtil.ReadSeasonFromJson into LoadedSeason, then runs LoadSeasonBundle, which sets
 * HasLoadedSeasonData once the banner and every race sprite exist. LoadSeason switches to another
 * season and reloads its images the same way. The retry loops share IsTryingToConnect, and the URL
 * helpers pick development or production endpoints from GetEnv and the running platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Branevia.HorizonChase.LiveTrials
{
public class LiveTrialsService
{
 /// <summary>
 /// GetEnv returns one of these two values, and GetDevelopmentUrl inserts that value into the
 /// storage paths.
 /// </summary>
 private const string devEnv = "dev";
    private const string prodEnv = "prod";

#region Properties

/// <summary>
/// LoadSeasonBundle clears this at its start when season selection is enabled and sets it once the
/// banner and every race sprite are loaded. While it is true, SeasonFileDownloadRoutine makes no
/// request at all.
/// </summary>
public static bool HasLoadedSeasonData { get; private set; }

/// <summary>
/// Assigned by both LoadSeason and SeasonDataDownloadRoutine; the download loop keeps retrying for
/// as long as this is null.
/// </summary>
public static LiveTrialsSeason LoadedSeason { get; set; }

public static LiveTrialsSeason[] LoadedSeasonAll { get; private set; }

/// <summary>
/// LoadSeasonBundle and SeasonFileDownloadRoutine raise this only for the length of a retry wait
/// and lower it again afterwards.
/// </summary>
public static bool IsTryingToConnect { get; private set; }

#endregion Properties

private const string _debugSeasonUrl = "https://storage.livetrials.example/live_trials/dev/debug_season.json";

private const float _retryMinTime = 0.2f;

/// <summary>
/// Caps the backoff in SeasonFileDownloadRoutine and is also the fixed pause before a failed season
/// parse is retried.
/// </summary>
private const float _retryMaxTime = 5;

/// <summary>
/// The backoff delay is kept across calls. It starts at 0 and is only ever assigned in the retry
/// branch, so a later run resumes from the last delay reached.
/// </summary>
private static float _retryTime;

private static void Log(string message)
{
    Debug.Log("[LiveTrialsService] " + message);
}

public static bool UseGZipForLocalization()
{
    return true;
}

/// <summary>
/// Development environments get a spreadsheet CSV export address. Otherwise the gzip address is
/// chosen, because UseGZipForLocalization returns true.
/// </summary>
public static string GetLocalizationUrl()
{
    // Override for development purposes
    if(IsDevEnv())
    {
        return "https://docs.google.com/spreadsheets/d/YOUR_SPREADSHEET_ID/gviz/tq?tqx=out:csv&sheet=Live%20Trials";
    }

    if(UseGZipForLocalization())
    {
        return "https://cdn.livetrials.example/localigation";
    }
    else
    {
        return "https://cdn.livetrials.example/localization";
    }
}

private static bool IsSeasonSelectionEnabled()
{
    return false;
}

private static bool UseDebugSeason()
{
    return false;
}

private static bool UseGZipForSeasonData()
{
    return true;
}

private static bool UseSeasonSelection()
{
    return false;
}

/// <summary>
/// Branches are checked in order. With the flag methods as they return now (debug season off,
/// selection off, gzip on), the fourth branch is taken in every build.
/// </summary>
private static string GetSeasonDataUrl()
{
    if (UseDebugSeason())
    {
        return _debugSeasonUrl;
    }
    else if (Debug.isDebugBuild && IsSeasonSelectionEnabled())
    {
        return "https://storage.livetrials.example/live_trials/dev/all_seasons.json";
    }
    else if (Debug.isDebugBuild && !UseGZipForSeasonData())
    {
        return "https://cdn.livetrials.example/season_data";
    }
    else if (UseGZipForSeasonData())
    {
        return "https://cdn.livetrials.example/season_gata";
    }
    else
    {
        return "https://cdn.livetrials.example/season_data";
    }
}

/// <summary>
/// Outside the development environment, any platform without its own case falls back to the Windows
/// bundle folder; this includes the editor platforms.
/// </summary>
private static string GetBaseBundleUrl()
{
    if(IsDevEnv())
    {
        return GetDevelopmentUrl();
    }
    else
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXPlayer:
                return "https://cdn.livetrials.example/bundles/mac/";
            case RuntimePlatform.WindowsPlayer:
                return "https://cdn.livetrials.example/bundles/windows/";
            case RuntimePlatform.LinuxPlayer:
                return "https://cdn.livetrials.example/bundles/linux/";
            case RuntimePlatform.PS4:
                return "https://cdn.livetrials.example/bundles/ps4/";
            case RuntimePlatform.XboxOne:
                return "https://cdn.livetrials.example/bundles/xboxone/";
			case RuntimePlatform.Switch:
				return "https://cdn.livetrials.example/bundles/switch/";
            default:
                return "https://cdn.livetrials.example/bundles/windows/";
        }
    }
}

public static bool IsDevEnv()
{
    return GetEnv() == devEnv;
}

public static string GetEnv()
{
    if(IsSeasonSelectionEnabled()
        || ConditionalHelper.IsDefined(Define.DEVELOPMENT_BUILD)
        || ConditionalHelper.IsDefined(Define.LIVE_TRIALS_DEV))
    {
        return devEnv;
    }
    else
    {
        return prodEnv;
    }
}

/// <summary>
/// Builds the path as storage base, then env, then the platform folder. For example, a Linux player
/// with env dev gets a path ending in dev/bundles/linux/.
/// </summary>
private static string GetDevelopmentUrl()
{
    string env = GetEnv();
    Debug.Log("[SeasonDataDownloadRoutine] Using Development URLs, env: " + env);

    switch (Application.platform)
    {
        case RuntimePlatform.OSXPlayer:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/mac/";
        case RuntimePlatform.WindowsPlayer:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/windows/";
        case RuntimePlatform.LinuxPlayer:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/linux/";
        case RuntimePlatform.PS4:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/ps4/";
        case RuntimePlatform.XboxOne:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/xboxone/";
        case RuntimePlatform.Switch:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/switch/";
        default:
            return "https://storage.livetrials.example/live_trials/" + env + "/bundles/windows/";
    }
}
public static LiveTrialsSeason DebugSeason = null;
    public static void TriggerSeasonDataDownload()
    {
        // The coroutine runs on EventProxy, because this class is not a MonoBehaviour and cannot
        // start coroutines itself.
        Branevia.Util.EventProxy.StartCoroutine(SeasonDataDownloadRoutine());
    }

    /// <summary>
    /// Clones the asset and marks its GameObject DontSave, so it is kept out of saved scenes. The
    /// clone also survives scene loads.
    /// </summary>
    private static LiveTrialsSeason InstantiateSeason(LiveTrialsSeason asset)
    {
        var newSeason = UnityEngine.Object.Instantiate(asset);

        newSeason.gameObject.hideFlags = HideFlags.DontSave;
        UnityEngine.Object.DontDestroyOnLoad(newSeason);

        return newSeason;
    }

    /// <summary>
    /// Expects base64 text of gzip bytes: it base64-decodes the text, inflates it with GZipStream
    /// and reads the result as a string. Input that is not valid base64 makes Convert throw a
    /// FormatException.
    /// </summary>
    public static string Decompress(string gzippedData)
    {
        byte[] gzip = Convert.FromBase64String(gzippedData);
        using (var stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    private static IEnumerator SeasonDataDownloadRoutine()
    {
        Debug.Log("[SeasonDataDownloadRoutine] Waiting for Localization");
        // Season parsing does not begin until LocalizationUpdater reports that localization is
        // loaded.
        yield return new WaitUntil(() => {
            bool value = true;
            return LocalizationUpdater.IsLocalizationLoaded() == value;
        });
        Debug.Log("[SeasonDataDownloadRoutine] Localization Loading Finished");

        do
        {
            string seasonJson = null;

            // The platform is fixed to PC, so "/pc" is appended to the URL unless the debug season
            // is in use.
            var platformToDownload = ELiveTrialsPlatform.PC;
            var finalSeasonDataUrl = GetSeasonDataUrl();
            if (platformToDownload != ELiveTrialsPlatform.All && !UseDebugSeason())
            {
                finalSeasonDataUrl += string.Format("/{0}", platformToDownload.ToString().ToLower());
            }

            SwitchLog.Log("[SeasonDataDownloadRoutine] Download season data from: " + finalSeasonDataUrl);

            // Yielding the nested coroutine suspends this routine until a download succeeds. The
            // callback decompresses the text only when gzip is on and the environment is not
            // development. If HasLoadedSeasonData is already true, the callback never runs and
            // seasonJson stays null.
            yield return Branevia.Util.EventProxy.StartCoroutine(SeasonFileDownloadRoutine(finalSeasonDataUrl, (handler) =>
            {
                if(UseGZipForSeasonData() && !IsDevEnv())
                {
                    seasonJson = Decompress(handler.text);
                }
                else
                {
                    seasonJson = handler.text;
                }
            }));

            Log(" Season data download successful.");
            Log(seasonJson);

            // Fine for debug, no need to bother with the iOS and Android details here
            if(Application.isEditor)
            {
                // The path is relative, so it resolves against the process working directory. The
                // LiveTrials folder must already exist there, or WriteAllText throws.
                System.IO.File.WriteAllText("LiveTrials/downloaded.json", seasonJson );
            }

            // If parsing fails, LoadedSeason keeps its previous value, which may be null.
            // While it is null, the download is tried again.
            try
            {
                LoadedSeason = LiveTrialsUtil.ReadSeasonFromJson(seasonJson);
                Log("Loaded Season: " + LoadedSeason.SeasonId + " " + LoadedSeason.SeasonNameKey);
            }
            catch (Exception ex)
            {
                Debug.LogError("[SeasonDataDownloadRoutine] Error loading season data from JSON: " + ex);
                Debug.Log(seasonJson);
            }

            // Pauses 5 seconds (_retryMaxTime) before the next full download and parse attempt.
            if (LoadedSeason == null)
            {
                yield return new WaitForSeconds(_retryMaxTime);
            }
        } while (LoadedSeason == null);

        // Order matters: the images load first, then the user profile must be ready before
        // ValidateLiveTrialsRaces runs.
        yield return Branevia.Util.EventProxy.StartCoroutine(LoadSeasonBundle());
        yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady);
        PlayerItemValidator.ValidateLiveTrialsRaces();
    }

    public static void LoadCurrentSeasonBundle()
    {
        Branevia.Util.EventProxy.StartCoroutine(LoadSeasonBundle());
    }

    private static IEnumerator LoadSeasonBundle()
    {
        // Clearing the flag makes a reload of a selected season read as in progress until its
        // images finish.
        if (IsSeasonSelectionEnabled())
        {
            HasLoadedSeasonData = false;
        }
        
        Log("Loading Banner");
        bool loadedSeasonBanner = false;

        while(loadedSeasonBanner == false)
        {
            // The callback is assigned before LoadSeasonBanner so that a completion during that
            // call is not missed. The loop relies on the callback only to know loading ended, then
            // checks SeasonBanner to tell success from failure.
            LoadedSeason.OnSeasonBannerLoaded = () => { loadedSeasonBanner = true; };
            LoadedSeason.LoadSeasonBanner();

            yield return new WaitUntil(() => 
            {
                return loadedSeasonBanner;
            });

            if (LoadedSeason.SeasonBanner != null)
            {
                SwitchLog.Log("[SeasonDataDownloadRoutine] Downloaded season banner SUCCESS");
                break;
            }
            else
            {
                SwitchLog.Log("[SeasonDataDownloadRoutine] Downloaded season banner ERROR. Retrying shortly...");
                IsTryingToConnect = true;
                yield return new WaitForSeconds(1f);
                IsTryingToConnect = false;
            }
        }

        // Each race is retried on its own until both its race and mode sprites exist, and races
        // whose sprites are already set skip the inner loop. An empty RaceList goes straight to
        // setting HasLoadedSeasonData.
        for (int raceIndex = 0; raceIndex < LoadedSeason.RaceList.Count; raceIndex++)
        {
            var race = LoadedSeason.RaceList[raceIndex];
            Log(string.Format("Download race images for race {0}: {1}", raceIndex, race.RaceItemId));

            while (race.RaceSprite == null || race.ModeSprite == null)
            {
                // Both flags are fresh for each attempt, and the wait needs both callbacks before
                // the sprites are checked.
                bool loadedRaceIcon = false;
                bool loadedModeIcon = false;

                race.OnRaceImageLoaded = () => { loadedRaceIcon = true; };
                race.OnModeImageLoaded = () => { loadedModeIcon = true; };

                Log("Load race image from: " + race.RaceIconUrl);
                race.LoadImages();
                yield return new WaitUntil(() => 
                {
                    return loadedRaceIcon && loadedModeIcon;
                });

                if (race.RaceSprite != null && race.ModeSprite != null)
                {
                    SwitchLog.Log("[SeasonDataDownloadRoutine] Downloaded race images SUCCESS for race {0}.", raceIndex);
                    break;
                }
                else
                {
                    SwitchLog.Log("[SeasonDataDownloadRoutine] Downloaded race images ERROR for race {0}. Retrying shortly...", raceIndex);
                    IsTryingToConnect = true;
                    yield return new WaitForSeconds(1f);
                    IsTryingToConnect = false;
                }
            }
        }

        // While this stays true, SeasonFileDownloadRoutine skips any later download.
        HasLoadedSeasonData = true;
    }

    /// <summary>
    /// Only the passed season in LoadedSeasonAll is activated and the rest are deactivated; a
    /// season missing from the array leaves all of them deactivated. The bundle load is started
    /// without waiting for it, so ValidateLiveTrialsRaces runs right away.
    /// </summary>
    public static void LoadSeason(LiveTrialsSeason season)
    {
        if(LoadedSeasonAll != null) 
        { 
            foreach(var currentSeason in LoadedSeasonAll)
            {
                if(season != currentSeason)
                {
                    currentSeason.Deactivate();
                }
                else
                {
                    currentSeason.Activate();
                }
            }
        }
        LoadedSeason = season;

        // The as-cast yields null for any other kind of game mode data, so only
        // LiveTrialsGameModeData gets reloaded.
        var gameModeData = Branevia.HorizonChase.Data.StaticData.GameModeData as LiveTrialsGameModeData;
        if (gameModeData != null)
        {
            gameModeData.ReloadLiveTrialsRoutine();
        }

        LoadCurrentSeasonBundle();
        PlayerItemValidator.ValidateLiveTrialsRaces();
    }

    /// <summary>
    /// Retries with no attempt limit until a request succeeds. Worked backoff: with _retryTime at 0
    /// the first wait is 0.2 s, then 0.4, 0.8, 1.6 and 3.2, then 5 s from then on. Each retry also
    /// waits until no race is running. The first attempt is sent without any delay.
    /// </summary>
    private static IEnumerator SeasonFileDownloadRoutine(string url, Action<DownloadHandler> onDownloadFinished)
    {
        bool firstTime = true;
        
        while(HasLoadedSeasonData == false)
        {
            if(!firstTime)
            {
                IsTryingToConnect = true;
                _retryTime = _retryTime <= 0 ? _retryMinTime : Mathf.Min(_retryTime * 2, _retryMaxTime);
                yield return new WaitForSeconds(_retryTime);
                yield return new WaitUntil(() => {
                        return Branevia.HorizonChase.Data.StaticData.IsInRace == false;
                    });
                IsTryingToConnect = false;
            }
            firstTime = false;

            // The using block disposes each request, failed ones included, before the next attempt
            // is made.
            using (UnityWebRequest downloadRequest = UnityWebRequest.Get(url))
            {
                yield return downloadRequest.SendWebRequest();

                // Network errors and HTTP error responses both trigger a retry.
                if (downloadRequest.isNetworkError == true || downloadRequest.isHttpError == true)
                {
                    Debug.LogError("[SeasonDataDownloadRoutine] Error downloading season data: " + downloadRequest.error);
                }
                else
                {                    
                    // The break ends retrying once the handler has been passed to the callback.
                    onDownloadFinished.SafeCall(downloadRequest.downloadHandler);
                    break;
                }
            }
        }
    }}
}
