using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using com.branevia.retroracers.model.item.game.upgrade;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// The car selection screen, driven with the keyboard, and the upgrades a car shows.
public class GarageTests : System.IDisposable
{
    readonly Logged _logged = new Logged();

    public void Dispose()
    {
        _logged.Dispose();
        Play.Leave();
    }

    /// <summary>Behind the launch check on the title (MapTests.ToTitle); answers the host's car screen.</summary>
    static CarSelectionManager Open()
    {
        MapTests.ToTitle();
        return GameObject.Find("UIRoot").GetComponentInChildren<CarSelectionManager>(true);
    }

    static void Key(KeyCode key)
    {
        Keys.Press(key);
        Play.Frames(1);
        Keys.Release(key);
        Play.Frames(1);
    }

    [Fact]
    public void OnlyAnUnlockedCarCanBePickedAndThePickStartsTheRaceWithIt()
    {
        var manager = Open();
        _logged.Clear();
        StaticData.StartGameMode(EGameMode.Campaign);
        // An upgrade won earlier (+15 km/h top speed), then the race picked on the track screen.
        StaticData.GameModeData.InstallUpgrade(GameItemContainer.Instance.GetGameItem<Upgrade>("upgrade_max_speed"));
        LoadingManager.Instance.CacheTrack("san_francisco_01");
        UIStateManager.ChangeState("CAR_SELECTION");
        // The first key press gives the player its device and the screen opens.
        Key(KeyCode.LeftShift);
        CarSelectionViewModel selection = manager.FullList[0];
        Play.Until(() => selection.HasInputBinding.Value && !InputHandler.IsInputBlocked);

        // The owned cruiser comes first, its top speed shown with the upgrade in the profile's unit (mph for English):
        // (500 + 15) km/h = 320 mph, times 0.55 rounded up; 171 without the upgrade.
        Assert.Equal("cruiser", StaticData.GameModeData.PlayerCars[0]);
        Assert.True(selection.AvailableToggle.Value);
        Assert.StartsWith("177", selection.FillSpeedBinding.Value.Stat);
        // Its 0-60 mph time (100 km/h): the gear curve (2t - t², PlayerCarData) passes 100 of its 500 km/h at 0.11 of its 18.3 s.
        Assert.Equal("2s 0-60 mph", selection.FillAccelerationBinding.Value.Stat);

        // Next is bliss, locked (40 tokens): choosing it does nothing.
        Key(KeyCode.RightArrow);
        Assert.False(selection.AvailableToggle.Value);
        Key(KeyCode.Return);
        Assert.False(selection.ReadyBinding.Value);

        Key(KeyCode.LeftArrow);
        Key(KeyCode.Return);
        Assert.True(selection.ReadyBinding.Value);
        _logged.AssertNoException();
        Play.Until(() => SceneManager.GetActiveScene().name == "san_francisco_01" && !LoadingManager.IsLoadingScene);
        Assert.Equal("cruiser", StaticData.GameModeData.PlayerCars[0]);
    }

    [Fact]
    public void EachUpgradeNotWonYetNamesTheBonusCityThatWinsIt()
    {
        var manager = Open();
        StaticData.StartGameMode(EGameMode.Campaign);
        // An upgrade won earlier, its reward already shown.
        StaticData.GameModeData.InstallUpgrade(GameItemContainer.Instance.GetGameItem<Upgrade>("upgrade_max_speed"));
        UserProfilePersistence.Instance.SetUpgradeAsHighlighted("upgrade_max_speed");
        LoadingManager.Instance.CacheTrack("san_francisco_01");
        UIStateManager.ChangeState("CAR_SELECTION");
        Key(KeyCode.LeftShift);
        CarSelectionViewModel selection = manager.FullList[0];
        Play.Until(() => selection.HasInputBinding.Value);

        // The won upgrade tells what it does; stepping right, each one not won yet names the bonus city whose podium wins it,
        // the catalogue's bonus cities in upgrade order.
        selection.ToggleUpgrades();
        Assert.Equal("Raises the top speed of every car.", selection.UpgradeDescBinding.Value);
        var locked = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            Key(KeyCode.RightArrow);
            locked.Add(selection.UpgradeDescBinding.Value);
        }
        Assert.Equal(new[] { "Finish 3rd or better in Atacama", "Finish 3rd or better in Amazon", "Finish 3rd or better in Mauna Kea" }, locked);
    }
}
