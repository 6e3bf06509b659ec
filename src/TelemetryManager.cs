using Branevia.HorizonChase.Telemetry.Helper;
using Branevia.HorizonChase.Telemetry.Model;
using System;
using System.Collections;
using UnityEngine;
using Branevia.HorizonChase.Services;

/// <summary>   Telemetry Manager. </summary>
public class TelemetryManager : MonoBehaviour
{
    #region Fields
    private string m_currentRaceId;
    private string m_currentCarId;

    private static TelemetryManager m_instance;
    #endregion // Fields

    #region Properties

    /// <summary> Gets or sets the current race identifier. </summary>
    /// <value> The current race identifier. </value>
    public string CurrentRaceId
    {
        // An unset or empty id reads as "Invalid" so telemetry events never carry a null or empty
        // race id.
        get { return string.IsNullOrEmpty(m_currentRaceId) ? "Invalid" : m_currentRaceId; }
        set { m_currentRaceId = value; }
    }

    /// <summary> Gets or sets the identifier of the current car. </summary>
    /// <value> The identifier of the current car. </value>
    public string CurrentCarId
    {
        // Same fallback as the race id: an unset or empty car id is reported as "Invalid".
        get { return string.IsNullOrEmpty(m_currentCarId) ? "Invalid" : m_currentCarId; }
        set { m_currentCarId = value; }
    }

    /// <summary> Gets the instance. </summary>
    /// <value> The instance. </value>
    public static TelemetryManager Instance
    {
        // Lazily creates a host object on first access, so the static Dispatch methods work even
        // when no TelemetryManager was placed in the scene.
        get
        {
            if (m_instance == null)
            {
                GameObject go = new GameObject("TelemetryManager");
                m_instance = go.AddComponent<TelemetryManager>();
            }

            return m_instance;
        }
    }
    #endregion // Properties

    /// <summary> Called when the script instance is being loaded. </summary>
    private void Awake()
    {
        // Keeps a single instance: a later duplicate removes only its component, and the first
        // instance survives scene loads.
        if (m_instance != null && m_instance != this)
        {
            Destroy(this);
        }
        else
        {
            m_instance = this;
            transform.parent = null; //Setting parent to null is a requirement to DontDestroyOnLoad to work.
            DontDestroyOnLoad(this);
        }
        
    }
    /// <summary> Check telemetry on session duration start up. </summary>
    /// <returns> An IEnumerator. </returns>
    private IEnumerator Start()
    {
        // Session timestamps come from the user profile, so the check waits until the profile has
        // loaded.
        yield return new WaitUntil(() => UserProfilePersistence.Instance.UserProfileReady == true);

        CheckSessionDuration();
    }

    /// <summary> Called when this object is destroyed. </summary>
    private void OnDestroy()
    {
        // Reading Instance here can create a new host object if the field is already null, so only
        // the instance that owns the slot clears it.
        if (Instance == this)
            m_instance = null;
    }

    /// <summary> Application unity callback. </summary>
    /// <remarks> Unity's OnApplicationPause Callback. </remarks> 
    /// <param name="p_paused"> True if p paused. </param>
    private void OnApplicationPause(bool p_paused)
    {
        // Pausing records a stop time; resuming runs the same check as startup, which may close
        // the old session and open a new one. Before the profile has loaded, Start runs the check.
        if (!UserProfilePersistence.Instance.UserProfileReady)
            return;

        CheckSessionDuration(!p_paused);
    }

    /// <summary> Application unity callback. </summary>
    /// <remarks> Unity's OnApplicationQuit Callback. </remarks> 
    private void OnApplicationQuit()
    {
        CheckSessionDuration(false);
    }

    /// <summary> Check session duration. </summary>
    /// <remarks> Called on startup (and every time application is resumed from pause), checks if elapsed time since start session and last stop session should be reseted.
    ///           It resets last stop session only in the case it hasn't hit the target as default (15 minutes) or never started a session before.
    /// 
    ///           Called on application pause/quit, updates only stop session.
    /// </remarks> 
    /// <param name="p_appRunning"> (Optional) True if p application running. </param>
    private void CheckSessionDuration(bool p_appRunning = true)
    {
        // On start or resume, a gap of more than 15 minutes since the last stop ends the stored
        // session and starts a new one; shorter gaps keep extending it.
        if (p_appRunning)
        {
            if (UserProfilePersistence.Instance.GetSessionRunning())
            {
                // Stored values are UTC ticks, so the gap is measured in UTC and is not affected
                // by local clock or time zone changes.
                DateTime lastStopped = new DateTime(UserProfilePersistence.Instance.GetSessionStopped(), DateTimeKind.Utc);
                DateTime now = DateTime.UtcNow;

                if ((now - lastStopped).TotalMinutes > 15d)
                {
                    DateTime sessionStarted = new DateTime(UserProfilePersistence.Instance.GetSessionStarted(), DateTimeKind.Utc);
                    // The reported duration ends at the last stop, not now, so idle time away from
                    // the app is not counted. For example, started 10:00, stopped 10:40 and
                    // resumed 11:30 reports 2400 seconds.
                    DispatchSessionEnded((int)(lastStopped - sessionStarted).TotalSeconds, UserProfilePersistence.Instance.GetSessionRaceCount());

                    UserProfilePersistence.Instance.SetSessionStarted(DateTime.UtcNow.Ticks);
                    UserProfilePersistence.Instance.SetSessionStopped(DateTime.UtcNow.Ticks);

                    DispatchSessionStarted();
                }
            }
            else
            {
                // No stored session yet: both timestamps are set to now and a start event is sent.
                UserProfilePersistence.Instance.SetSessionStarted(DateTime.UtcNow.Ticks);
                UserProfilePersistence.Instance.SetSessionStopped(DateTime.UtcNow.Ticks);

                DispatchSessionStarted();
            }
        }
        else
        {
            // Quit or pause only moves the stop time; the session end event is sent on the next
            // start or resume.
            UserProfilePersistence.Instance.SetSessionStopped(DateTime.UtcNow.Ticks);
        }
    }

    /// <summary> Gets the total race count. </summary>
    /// <returns> The total race count. </returns>
    private int GetTotalRaceCount()
    {
        return UserProfilePersistence.Instance.UserProfile.TotalRaceCount;
    }

    /// <summary> Gets the total tokens. </summary>
    /// <returns> The total tokens. </returns>
    private int GetTotalTokens()
    {
        return UserProfilePersistence.Instance.UserProfile.NumberOfTokens;
    }

    /// <summary> Gets the total raced time. </summary>
    /// <returns> The total raced time. </returns>
    private int GetTotalRacedTime()
    {
        // Stored race time is fractional; it is floored to whole units for the event, so 59.9
        // becomes 59.
        return Mathf.FloorToInt(UserProfilePersistence.Instance.UserProfile.TotalRaceTime);
    }

    #region Telemetry Event Dispatching

    public static void DispatchSessionStarted()
    {
        SessionStartedEvent.SessionStartedEventBuilder builder = new SessionStartedEvent.SessionStartedEventBuilder();

        TelemetryService.SubmitEvent(builder.Build());
    }

    public static void DispatchSessionEnded(int p_gameplayTime, int p_raceCount)
    {
        SessionEndedEvent.SessionEndedEventBuilder builder = new SessionEndedEvent.SessionEndedEventBuilder();

        builder.SessionGameplayTime = p_gameplayTime;
        builder.SessionRaceCount = p_raceCount;

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for upgrade unlocked. </summary>
    /// <param name="p_upgradeId"> Identifier for the upgrade. </param>
    public static void DispatchUpgradeUnlocked(string p_upgradeId)
    {
        UpgradeUnlockedEvent.UpgradeUnlockedEventBuilder builder = new UpgradeUnlockedEvent.UpgradeUnlockedEventBuilder();

        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.RaceId = Instance.CurrentRaceId;
        builder.UpgradeId = p_upgradeId;

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for car unlocked. </summary>
    /// <param name="p_carId"> Identifier for the car. </param>
    public static void DispatchCarUnlocked(string p_carId)
    {
        CarUnlockedEvent.CarUnlockedEventBuilder builder = new CarUnlockedEvent.CarUnlockedEventBuilder();

        builder.CarId = p_carId;
        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.RaceId = Instance.CurrentRaceId;

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for cup completed. </summary>
    /// <param name="p_completionType"> Type of the completion. </param>
    /// <param name="p_cupId">          Identifier for the cup. </param>
    /// <param name="p_cupRaceCount"> Number of cup races. </param>
    /// <param name="p_cupTotalTime"> Seconds spent in the cup. </param>
    public static void DispatchCupCompleted(TelemetryCompletionType p_completionType, string p_cupId, int p_cupRaceCount, int p_cupTotalTime)
    {
        CupCompletedEvent.CupCompletedEventBuilder builder = new CupCompletedEvent.CupCompletedEventBuilder();

        builder.CompletionType = p_completionType;
        builder.CupId = p_cupId;
        builder.CupRaceCount = p_cupRaceCount;
        builder.CupTotalTime = p_cupTotalTime;

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for cup unlocked. </summary>
    /// <param name="p_cupId"> Identifier for the cup. </param>
    public static void DispatchCupUnlocked(string p_cupId)
    {
        CupUnlockedEvent.CupUnlockedEventBuilder builder = new CupUnlockedEvent.CupUnlockedEventBuilder();

        builder.RaceId = Instance.CurrentRaceId;
        builder.CupId = p_cupId;
        builder.GameRaceCount = Instance.GetTotalRaceCount();

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for game completed. </summary>
    /// <param name="p_completionType"> Type of the completion. </param>
    public static void DispatchGameCompleted(TelemetryCompletionType p_completionType)
    {
        GameCompletedEvent.GameCompletedEventBuilder builder = new GameCompletedEvent.GameCompletedEventBuilder();

        builder.CompletionType = p_completionType;
        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.GameTotalCoins = Instance.GetTotalTokens();
        builder.GameTotalTime = Instance.GetTotalRacedTime();

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for first race completed. </summary>
    /// <param name="p_resultData"> Information describing the result. </param>
    public static void DispatchFirstRaceCompleted(RaceResultsData p_resultData)
    {
        FirstRaceCompletedEvent.FirstRaceCompletedEventBuilder builder = new FirstRaceCompletedEvent.FirstRaceCompletedEventBuilder();

        builder.CarId = Instance.CurrentCarId;
        builder.RaceId = Instance.CurrentRaceId;
        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.GameTotalCoins = Instance.GetTotalTokens();
        builder.PlayerPosition = p_resultData.PlayerPosition;
        builder.RaceCoinsRatio = p_resultData.CollectedCoinsRatio;
        builder.RaceRemainingFuel = p_resultData.RemainingFuelRatio;
        builder.RaceTime = p_resultData.RaceTime;
        builder.RaceTimesPlayed = p_resultData.RaceTimesPlayed;
        builder.RaceUpgradesUsed = p_resultData.UpgradesUsed;

        TelemetryService.SubmitEvent(builder.Build());

        // The flag is set after the event is submitted, so every later race completion goes to
        // DispatchRaceCompleted instead.
        UserProfilePersistence.Instance.SetHasFinishedFirstRace(true);
    }

    /// <summary> Dispatch a telemetry for race completed. </summary>
    /// <param name="p_resultData"> Information describing the result. </param>
    public static void DispatchRaceCompleted(RaceResultsData p_resultData)
    {
        // The first finished race is reported once as its own event type and not also as a regular
        // race completion.
        if (!UserProfilePersistence.Instance.UserProfile.HasFinishedFirstRace)
        {
            DispatchFirstRaceCompleted(p_resultData);
            return;
        }
        RaceCompletedEvent.RaceCompletedEventBuilder builder = new RaceCompletedEvent.RaceCompletedEventBuilder();

        builder.CarId = Instance.CurrentCarId;
        builder.RaceId = Instance.CurrentRaceId;
        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.GameTotalCoins = Instance.GetTotalTokens();
        builder.PlayerPosition = p_resultData.PlayerPosition;
        builder.RaceCoinsRatio = p_resultData.CollectedCoinsRatio;
        builder.RaceRemainingFuel = p_resultData.RemainingFuelRatio;
        builder.RaceTime = p_resultData.RaceTime;
        builder.RaceTimesPlayed = p_resultData.RaceTimesPlayed;
        builder.RaceUpgradesUsed = p_resultData.UpgradesUsed;

        TelemetryService.SubmitEvent(builder.Build());
    }

    /// <summary> Dispatch a telemetry for race failed. </summary>
    /// <param name="p_raceTimesPlayed"> Number of race times played. </param>
    /// <param name="p_upgradesUsed"> Number of upgrades used. </param>
    /// <param name="p_raceForfeit">  True if race forfeit. </param>
    public static void DispatchRaceFailed(int p_raceTimesPlayed, int p_upgradesUsed, bool p_raceForfeit)
    {
        RaceFailedEvent.RaceFailedEventEventBuilder builder = new RaceFailedEvent.RaceFailedEventEventBuilder();
       
        builder.CarId = Instance.CurrentCarId;
        builder.RaceId = Instance.CurrentRaceId;
        builder.GameRaceCount = Instance.GetTotalRaceCount();
        builder.GameTotalCoins = Instance.GetTotalTokens();
        builder.RaceTimesPlayed = p_raceTimesPlayed;
        builder.RaceUpgradesUsed = p_upgradesUsed;
        builder.RaceForfeit = p_raceForfeit;

        TelemetryService.SubmitEvent(builder.Build());
    }
    #endregion // Telemetry Event Dispatching


}
