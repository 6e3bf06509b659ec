using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The exceptions the player loop logs while a test runs (a logged exception is a defect even when the run goes on).</summary>
sealed class Logged : IDisposable
{
    readonly List<string> _exceptions = new List<string>();

    public Logged() => Application.logMessageReceived += OnLog;

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) _exceptions.Add(message + "\n" + stack);
    }

    public void AssertNoException() => Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));

    public void Dispose() => Application.logMessageReceived -= OnLog;
}
