using System;
using UnityEngine;

/// <summary>
/// Game clock over UnityEngine.Time that can be paused. Pausing stops scaled time (timeScale 0)
/// and unpausing restores the scale that was set before.
/// </summary>
public static class TimeManager
{
    private static Action<bool> s_pauseListeners;
    private static float s_timeScaleBeforePause = 1f;

    public static bool isPaused { get; private set; }

    /// <summary>
    /// A pause belongs to the race: leaving it (retry, quit, any scene load) ends the pause.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        LoadingManager.AddListener(Unpause, null);
    }

    /// <summary>
    /// Set once per frame by the update loop, so cars can cache values per frame.
    /// </summary>
    public static int frameCount { get; set; }

    public static float deltaTime { get { return isPaused ? 0f : Time.deltaTime; } }

    public static float smoothDeltaTime { get { return Time.smoothDeltaTime; } }

    public static float time { get { return Time.time; } }

    public static void AddPauseListener(Action<bool> listener)
    {
        s_pauseListeners += listener;
    }

    public static void RemovePauseListener(Action<bool> listener)
    {
        s_pauseListeners -= listener;
    }

    /// <summary>
    /// Listeners hear only real changes, so pausing twice notifies once.
    /// </summary>
    public static void Pause(bool paused)
    {
        if (paused == isPaused)
        {
            return;
        }

        if (paused)
        {
            s_timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
        }
        else
        {
            Time.timeScale = s_timeScaleBeforePause;
        }

        isPaused = paused;
        s_pauseListeners.SafeCall(paused);
    }

    public static void Unpause()
    {
        Pause(false);
    }
}
