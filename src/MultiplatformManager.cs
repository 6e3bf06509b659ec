/*
 * Finds the running platform once, when the class is first used. It tries each platform check in
 * the dictionary and stores the first match in CurrentPlatform. With every check shown returning
 * false, CurrentPlatform resolves to null and an error is logged. The Platform-to-string
 * conversion returns null for null, so the startup log line still prints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MultiplatformManager
{
    /// <summary>
    /// Each key is a check method, and its value is the platform reported when that check returns
    /// true.
    /// </summary>
    private static readonly Dictionary<Func<bool>, Platform> PlatformDictionary = new Dictionary<Func<bool>, Platform>
    {
        { IsSteam, Platform.Steam },
        { IsEpic, Platform.Epic },
        { IsDiscord, Platform.Discord },
        { IsPS4, Platform.PS4 },
        { IsSwitch, Platform.Switch },
        { IsXboxOne, Platform.XboxOne }
    };

    public static Platform CurrentPlatform { get; private set; }

    static MultiplatformManager()
    {
        CurrentPlatform = GetCurrentPlatform();
        Log("Platform is: " + (string)CurrentPlatform);
    }

    /// <summary>
    /// Returns the value of the first check that returns true during enumeration. If none does, it
    /// logs an error and returns null.
    /// </summary>
    private static Platform GetCurrentPlatform()
    {
        foreach (var platformPair in PlatformDictionary)
        {
            if (platformPair.Key())
            {
                return platformPair.Value;
            }
        }

        Log("Platform cannot be left NULL", LogType.Error);
        return null;
    }

    /// <summary>
    /// Prefixes every message with the class tag. Only Error and Log are handled, and any other
    /// LogType throws ArgumentOutOfRangeException.
    /// </summary>
    private static void Log(string message, LogType logType = LogType.Log)
    {
        switch (logType)
        {
            case LogType.Error:
                Debug.LogError("[MultiplatformManager] " + message);
                break;
            case LogType.Log:
                Debug.Log("[MultiplatformManager] " + message);
                break;
            default:
                throw new ArgumentOutOfRangeException("logType", logType, null);
        }
    }

    public static bool IsSwitch()
    {
        return false;
    }

    public static bool IsXboxOne()
    {
        return false;
    }

    public static bool IsPS4()
    {
        return false;
    }

    public static bool IsSteam()
    {
        return false;
    }

    public static bool IsDiscord()
    {
        return false;
    }

    public static bool IsEpic()
    {
        return false;
    }
}
