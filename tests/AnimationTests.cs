using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.cup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// Steps that the engine's animations start, through the controllers and clips of host/Animators.cs.
public class AnimationTests : IDisposable
{
    readonly List<string> _exceptions = new List<string>();

    /// <summary>The board's stored rows go with the run, as they would with the process.</summary>
    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        ResultsBoardViewModel.LastListShown.Clear();
    }

    void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception) _exceptions.Add(message);
    }

    /// <summary>Behind the launch check, on the title screen, a key claims the profile; from then on the exceptions the game logs are kept.</summary>
    void ToMenu()
    {
        Chain.ToTitle();
        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Chain.Frames(10); // the map's cups refresh one a frame once the profile is up (CupSelectorController.UpdateCompletedStatus)
        Application.logMessageReceived += OnLog;
    }

    [Fact]
    public void TheWorldTourEndingGoesOnToItsCredits()
    {
        ToMenu();
        UIStateManager.GoToCampaignEnding();
        Assert.True(Chain.Run(() => Chain.TopState == "CREDITS_ENDING", 1200));
        Assert.True(GameObject.Find("CREDITS_ENDING").GetComponent<CreditsViewModel>().isActiveAndEnabled);
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void TheCreditsEndByThemselvesAndGoBackToTheOptions()
    {
        ToMenu();
        UIStateManager.ShowOptions();
        Chain.Frames(2);

        UnityEngine.Object.FindObjectOfType<OptionsMenuViewModel>().ShowCredits();
        Assert.True(Chain.Run(() => UIStateManager.GetTopActiveState() == "CREDITS_MENU", 30));
        var credits = GameObject.Find("CREDITS_MENU").GetComponent<CreditsViewModel>();
        Assert.False(Chain.Run(() => UIStateManager.GetTopActiveState() != "CREDITS_MENU", 29 * 60));
        Assert.True(Chain.Run(() => UIStateManager.GetTopActiveState() == "OPTIONS_GENERAL", 2 * 60));
        Assert.False(credits.isActiveAndEnabled);
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void ATournamentsResultsBoardSortsTheTableAfterItsAnimation()
    {
        // Behind the launch check with a loaded profile (Play.Launch), the host's UI scene and race scenes.
        RaceScene.RegisterAll();
        Play.Launch();
        StartScenes.Register();
        UIPreLoader.IsDone = false;
        SceneManager.LoadScene(HorizonScene.UI, LoadSceneMode.Additive);
        Play.Until(() => UIPreLoader.IsDone);
        StaticData.StartGameMode(EGameMode.Tournament);
        var tournament = (TournamentGameModeData)StaticData.GameModeData;
        tournament.SelectedCup = GameItemContainer.Instance.GetGameItem<Cup>("01_california");
        tournament.Difficulty = UserProfile.ETournamentMode.Easy;
        tournament.PlayerCars[0] = "cruiser";
        Play.Race();
        Application.logMessageReceived += OnLog; // from the race on (loading it is not the point here)
        // Points from the cup's earlier races: 10 and the 17 of a 2nd place put the player ahead of the winner's 20.
        tournament.RacerData.Single(r => r.IsPlayer).CurrentScore = 10;
        Play.Finish(2);
        var board = ResultsBoardViewModel.Instance;
        Assert.True(Chain.Run(() => board.isActiveAndEnabled, 60));
        Assert.Equal("2", board.Items.Value.Single(row => row.RacerData.IsPlayer).Position);

        board.NextScreen();
        Chain.Frames(1);
        Assert.False(board.Items.Value[0].RacerData.IsPlayer);
        Assert.True(Chain.Run(() => board.Items.Value[0].RacerData.IsPlayer, 60));
        Assert.Equal("1", board.Items.Value[0].Position);
        Assert.Equal(board.Items.Value, ResultsBoardViewModel.LastListShown);
        Assert.Empty(_exceptions);
    }

    [Fact]
    public void TheTournamentRacesScreenTakesAKeyAfterItsAnimation()
    {
        ToMenu();
        StaticData.StartGameMode(EGameMode.Tournament);
        ((TournamentGameModeData)StaticData.GameModeData).Difficulty = UserProfile.ETournamentMode.Easy;
        UIStateManager.ChangeState("TOURNAMENT");
        Chain.Frames(2);
        var races = GameObject.Find("TOURNAMENT").GetComponent<TournamentRacesViewModel>();
        var animator = races.GetComponent<Animator>();
        var first = races.RaceDataList.Value.Select(r => r.RaceName).ToList();

        Keys.Press(KeyCode.RightArrow);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.RightArrow);
        Chain.Frames(1);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("slide_left"));
        Assert.True(Chain.Run(() => animator.GetCurrentAnimatorStateInfo(0).IsName("idle"), 30));
        Assert.NotEqual(first, races.RaceDataList.Value.Select(r => r.RaceName).ToList());
        Assert.Empty(_exceptions);
    }
}
