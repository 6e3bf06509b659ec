using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base.Config;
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

    /// <summary>A plain screen for a state the host's UI scene doesn't show yet (another part's screen).</summary>
    static void Screen(string state)
    {
        Transform root = GameObject.Find("UIRoot").transform;
        if (!root.GetComponentsInChildren<ViewConfiguration>(true).Any(view => view.ShowOnStateList.Contains(state)))
            StartScenes.View(root, UILayers.Base, state);
    }

    [Fact]
    public void AnEndurancePrizeRaceWonOffersUpgradesOnTheCarScreen()
    {
        ToTitle();
        Screen("RESULTS");
        StaticData.StartGameMode(EGameMode.Endurance);
        var endurance = (EnduranceGameModeData)StaticData.GameModeData;
        endurance.Difficulty = UserProfile.EEnduranceMode.Races12;
        endurance.PlayerCars[0] = "cruiser";
        endurance.StartNew();
        // The 12-race series' prize is on its third race (index 2): won, its results lead to the car screen's upgrade picker.
        for (int race = 0; race < 3; race++)
        {
            Play.Race();
            Play.Finish(1);
            UIStateManager.ShowNext();
            Play.Until(() => !LoadingManager.IsLoadingScene && (Play.TopState == "CAR_SELECTION" || !StaticData.IsInRace));
        }
        var picker = GameObject.Find("UIRoot").GetComponentInChildren<RewardsNewUpgradeEnduranceViewModel>();
        Play.Until(() => picker != null && picker.Upgrades.Value != null);
        Assert.Equal(new[] { "upgrade_max_speed", "upgrade_acceleration", "upgrade_nitro_uses" }, picker.Upgrades.Value.Select(u => u.Upgrade.ItemId));
        _logged.AssertNoException();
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
