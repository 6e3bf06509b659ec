using System.Reflection;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>UIStateManager's navigation table, its popups answered by keys, the transition delays and the save on pause, on the UI the start chain builds.</summary>
public class UiFlowTests
{
    static string Next()
    {
        UIStateManager.ShowNext();
        // The two frames let ShowNext's transition finish before the top state is read.
        Chain.Frames(2);
        return Chain.TopState;
    }

    static string Previous()
    {
        UIStateManager.ShowPrevious();
        return Chain.TopState;
    }

    [Fact]
    public void ShowNextAndShowPrevious_WalkTheTournamentFlow_AndBackToTitle()
    {
        using var logged = new Logged();
        // Title, player count and the tournament's button and difficulty by keys: each screen's ShowNext.
        MenuTests.ToModeMenu();
        MenuTests.Walk(KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION", KeyCode.Return, "TOURNAMENT");
        Assert.Equal("CAR_SELECTION", Next());
        Assert.True(GameObject.Find("CAR_SELECTION").activeInHierarchy);
        // GameObject.Find skips inactive objects, so null means the tournament screen was turned
        // off.
        Assert.Null(GameObject.Find("TOURNAMENT"));

        Assert.Equal("TOURNAMENT", Previous());
        Assert.Equal("TOURNAMENT_SELECTION", Previous());
        Assert.Equal("MODE_SELECTION", Previous());
        // Going back to mode selection clears the chosen game mode.
        Assert.Equal(EGameMode.None, StaticData.SelectedGameMode);
        Assert.Equal("PLAYERCOUNT_SELECTION", Previous());
        Assert.Equal("TITLE", Previous());
        Assert.Null(InputHandler.Instance.CurrentSaveDataUser);
        Assert.Equal(new[] { "TITLE" }, UIStateManager.CurrentStack());
        logged.AssertNoException();
    }

    static void Tap(KeyCode key)
    {
        Keys.Press(key);
        PlayerLoop.Frame();
        // Releasing after one frame keeps the key down for a single frame only.
        Keys.Release(key);
    }

    [Fact]
    public void EscapeOnTitle_OpensTheExitPopupAboveIt_AndEscapeAnswersIt()
    {
        Chain.ToTitle();
        Tap(KeyCode.Escape);

        // The popup takes its own layer while the title stays the top state.
        Assert.Equal("POPUP_GENERIC", UIManager().OrderedStates[UILayers.Popup]);
        Assert.Equal("TITLE", Chain.TopState);
        var popup = GameObject.Find("POPUP_GENERIC").GetComponent<PopupGenericViewModel>();
        Assert.Equal(TextLocalization.Localize("exit_game_title"), popup.Title.Value);

        // The popup holds keys back a moment as it opens; then its cancel legend takes Escape.
        Assert.True(Chain.Run(() => !InputHandler.IsInputBlocked, 60));
        Tap(KeyCode.Escape);
        Chain.Frames(2);
        Assert.Null(UIManager().OrderedStates[UILayers.Popup]);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal("TITLE", Chain.TopState);
    }

    [Fact]
    public void ANewResolutionIsKeptByReturnOnItsPopup_AndRolledBackWhenTheCountdownEnds()
    {
        Chain.ToTitle();
        bool kept = false, rolledBack = false;
        UIStateManager.ShowGenericPopup(EPopupType.Resolution, () => kept = true, () => rolledBack = true, null);
        Assert.True(Chain.Run(() => !InputHandler.IsInputBlocked, 60));
        Tap(KeyCode.Return);
        Chain.Frames(2);
        Assert.True(kept);
        Assert.Null(UIManager().OrderedStates[UILayers.Popup]);

        // The keep callback now clears kept, so kept staying true shows the countdown end calls
        // only the rollback callback.
        UIStateManager.ShowGenericPopup(EPopupType.Resolution, () => kept = false, () => rolledBack = true, null);
        // 60 * 14 = 840 frames pass with no rollback; the next assert gives the countdown up to
        // 120 more frames to end.
        Chain.Frames(60 * 14);
        Assert.False(rolledBack);
        Assert.True(Chain.Run(() => rolledBack, 120));
        Assert.True(kept);
    }

    [Fact]
    public void BackToTitle_TheKeyThatWentBackDoesNotClaimTheProfileAgain()
    {
        Chain.ToTitle();
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));

        // The player-count screen goes back on the frame its cancel key (Backspace) is down, and the title reads any key.
        Keys.Press(KeyCode.Backspace);
        // Called while Backspace is still down, so the title opens on a frame where a key is held;
        // the null user below shows that key is not taken as a new claim.
        UIStateManager.ShowPrevious();
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Backspace);
        Chain.Frames(2);
        Assert.Equal("TITLE", Chain.TopState);
        Assert.Null(InputHandler.Instance.CurrentSaveDataUser);

        Assert.True(Chain.Run(() => !InputHandler.IsInputBlocked, 60));
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
    }

    [Fact]
    public void PausingTheApp_SavesTheProfile()
    {
        Chain.ToTitle();
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => UserProfilePersistence.Instance.UserProfileReady, 30));
        UserProfilePersistence.Instance.UserProfile.LastChosenCar = "bliss";
        PlayerLoop.SendApplicationPause(true);
        Chain.Frames(2);

        // As after a restart: the profile read back from the save.
        typeof(UserProfilePersistence).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        UserProfilePersistence.Instance.Load(InputHandler.Instance.Platform.DefaultUser);
        Assert.Equal("bliss", UserProfilePersistence.Instance.UserProfile.LastChosenCar);
    }

    static Branevia.UI.Base.UIManager UIManager() => Branevia.UI.Base.UIManager.Instance;
}
