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

// J10: the car selection screen, driven with the keyboard, and the upgrades a car shows.
public class GarageTests : System.IDisposable
{
    public void Dispose() => Play.Leave();

    /// <summary>Car models as the car list names them (Cars/&lt;name&gt;), with the shadow the selection screen retints.</summary>
    static void CarModels()
    {
        foreach (string name in new[] { "cruiser", "bliss", "infinity", "summer", "rookie", "storm", "blaze", "comet" })
        {
            Prefabs.Register("Cars/" + name, () =>
            {
                var model = new GameObject(name);
                new GameObject("shadow", typeof(MeshRenderer)).transform.SetParent(model.transform, false);
                return model;
            });
        }
    }

    /// <summary>
    /// The car selection screen: its manager with the "content" holder, the per-player view template (carousel, camera, upgrade
    /// slots, button legend and its "select" command) and the carousel slot template.
    /// </summary>
    static CarSelectionManager CarSelection(Transform root)
    {
        var manager = Play.View(root, "CAR_SELECTION").AddComponent<CarSelectionManager>();
        new GameObject("content").transform.SetParent(manager.transform, false);
        manager.CarModelDataListAsset = CarModelDataList.Instance;
        manager.PlayerCarData = Resources.Load<CarData>("Race/PlayerCarData");
        manager.CarTemplateQuarter = Scenes.BuildAsset(() =>
        {
            var slot = new GameObject("slot", typeof(RectTransform));
            new GameObject("holder").transform.SetParent(slot.transform, false);
            return slot;
        });
        manager.Full = manager.Half = manager.Quarter = Scenes.BuildAsset(() =>
        {
            var screen = new GameObject("PlayerScreen", typeof(RectTransform), typeof(CanvasGroup));
            var view = screen.AddComponent<CarSelectionViewModel>();
            view.Manager = manager;
            view.CarModelDataListAsset = CarModelDataList.Instance;
            view.CarModelContainer = new GameObject("Cars");
            view.CarModelContainer.transform.SetParent(screen.transform, false);
            new GameObject("Camera", typeof(Camera)).transform.SetParent(screen.transform, false);
            view.UpgradeTemplate = new GameObject("Upgrade", typeof(Animator)).AddComponent<CarSelectionUpgradeViewModel>();
            view.UpgradeContainer = screen.transform;
            view.UpgradeViewModelList = new List<CarSelectionUpgradeViewModel>();
            view.VictoryLockAnimator = screen.GetComponent<Animator>();
            view.ActionsRoot = screen.AddComponent<ScreenMappedActionsRoot>();
            view.ActionsLegendViewModel = screen.AddComponent<ScreenMappedLegendViewModel>();
            // The "select" legend's command: the view's submit.
            var select = new GameObject("Select");
            select.transform.SetParent(screen.transform, false);
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"HandleSubmit\", \"KeyDisplayCommand\": \"select\"}", select.AddComponent<ScreenMappedAction>());
            return view;
        });
        return manager;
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
        CarModels();
        Play.Launch();
        Play.RaceScenes();
        CarSelectionManager manager = null;
        Play.Ui(root => manager = CarSelection(root));
        StaticData.StartGameMode(EGameMode.Campaign);
        // An upgrade won earlier (+15 km/h top speed), then the race picked on the track screen.
        StaticData.GameModeData.InstallUpgrade(GameItemContainer.Instance.GetGameItem<Upgrade>("upgrade_max_speed"));
        LoadingManager.Instance.CacheTrack("san_francisco_01");
        UIStateManager.ChangeState("CAR_SELECTION");
        // The first key press gives the player its device and the screen opens.
        Key(KeyCode.LeftShift);
        CarSelectionViewModel selection = manager.FullList[0];
        Play.Until(() => selection.CanvasGroup.interactable);

        // The owned cruiser comes first, its top speed shown with the upgrade in the profile's unit (mph for English):
        // (500 + 15) km/h = 320 mph, times 0.55 rounded up; 171 without the upgrade.
        Assert.Equal("cruiser", StaticData.GameModeData.PlayerCars[0]);
        Assert.True(selection.AvailableToggle.Value);
        Assert.StartsWith("177", selection.FillSpeedBinding.Value.Stat);

        // Next is bliss, locked (40 tokens): choosing it does nothing.
        Key(KeyCode.RightArrow);
        Assert.False(selection.AvailableToggle.Value);
        Key(KeyCode.Return);
        Assert.False(selection.ReadyBinding.Value);

        Key(KeyCode.LeftArrow);
        Key(KeyCode.Return);
        Assert.True(selection.ReadyBinding.Value);
        Play.Until(() => SceneManager.GetActiveScene().name == "san_francisco_01" && !LoadingManager.IsLoadingScene);
        Assert.Equal("cruiser", StaticData.GameModeData.PlayerCars[0]);
    }

    [Fact]
    public void EachUpgradeNotWonYetNamesTheBonusCityThatWinsIt()
    {
        CarModels();
        Play.Launch();
        Play.RaceScenes();
        CarSelectionManager manager = null;
        Play.Ui(root => manager = CarSelection(root));
        StaticData.StartGameMode(EGameMode.Campaign);
        // An upgrade won earlier, its reward already shown.
        StaticData.GameModeData.InstallUpgrade(GameItemContainer.Instance.GetGameItem<Upgrade>("upgrade_max_speed"));
        UserProfilePersistence.Instance.SetUpgradeAsHighlighted("upgrade_max_speed");
        LoadingManager.Instance.CacheTrack("san_francisco_01");
        UIStateManager.ChangeState("CAR_SELECTION");
        Key(KeyCode.LeftShift);
        CarSelectionViewModel selection = manager.FullList[0];
        Play.Until(() => selection.CanvasGroup.interactable);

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
