using System;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using UnityEngine;
using UnityEngine.SceneManagement;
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

/// <summary>J5-J7: the map, car-selection and ending scenes of the host, reached behind the launch check by the game's own calls.</summary>
public class MapTests : IDisposable
{
    readonly Logged _logged = new Logged();

    public void Dispose()
    {
        _logged.Dispose();
        Play.Leave();
    }

    /// <summary>Behind the launch check on the title, the profile claimed as the title does.</summary>
    static void ToTitle()
    {
        RaceScene.RegisterAll();
        Chain.ToTitle();
        InputHandler.Instance.SetSaveDataUser(InputHandler.Instance.Players[0].User);
    }

    [Fact]
    public void EachModesEndingSceneLoadsWithItsManager()
    {
        ToTitle();
        StaticData.StartGameMode(EGameMode.Campaign);
        UIStateManager.GoToCampaignEnding();
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.CampaignEnding.Name, SceneManager.GetActiveScene().name);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CampaignEndingManager>());

        // The tournament's last results load its podium (TournamentGameModeData.OnAfterLastRaceResults); no racer of the player's
        // is on it, so the defeat follows once the results are shown.
        StaticData.StartGameMode(EGameMode.Tournament);
        LoadingManager.Instance.LoadHorizonScene(HorizonScene.TournamentPodium);
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.TournamentPodium.Name, SceneManager.GetActiveScene().name);
        StaticData.GameModeData.OnAfterResultsShown();
        Play.Frames(2);

        StaticData.StartGameMode(EGameMode.Endurance);
        UIStateManager.GoToEndurancePodium();
        Play.Until(() => !LoadingManager.IsLoadingScene);
        Assert.Equal(HorizonScene.EndurancePodium.Name, SceneManager.GetActiveScene().name);
        Assert.Same(UnityEngine.Object.FindObjectOfType<MultiRaceEndingManager>(), MultiRaceEndingManager.Instance);
        _logged.AssertNoException();
    }
}
