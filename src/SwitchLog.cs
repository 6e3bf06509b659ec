/*
 * Hooks Unity's log event so every message, with its type and stack trace, is passed to Log; the
 * hook is added on first use of the class.
 */
using UnityEngine;

public static class SwitchLog
{
    static SwitchLog()
    {
        // Send Debug.Log
        Application.logMessageReceived += (string condition, string trace, LogType type) =>
        {
            Log("■UNITY■> " + type + ": " + condition + " trace:" + trace);
        };
    }

    static public void Log(string log, params object[] args)
    {
    }
}
