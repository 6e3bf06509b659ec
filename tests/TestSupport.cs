using System;
using System.IO;
using Branevia.HorizonChase.Data;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Puts the engine stand-in and the game's session state back to a fresh start, with saves in a new temp folder.</summary>
static class Fresh
{
    public static string Start()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("UNITY_STANDIN_PERSISTENT_DATA_PATH", data);
        PlayerLoop.Reset();
        UnityEngine.Random.InitState(0); // the seed a new process starts with: random delays and picks repeat whatever ran before
        StaticData.Reset();
        return data;
    }
}
