// The map, car-selection and ending scenes, and their screens in the UI scene, as the engine would read them from the scene files (the host plays the engine's part): plain objects, blank art.
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>The World Tour map and its screens, the car-selection scene and screen, the ending scenes.</summary>
public static class MapScenes
{
    /// <summary>The screens of the UI scene that show the map and the cars.</summary>
    public static void BuildScreens(Transform root)
    {
        CarSelection(root);
    }

    /// <summary>
    /// The car selection screen: its manager with the "content" holder, the per-player view template (carousel, camera and light,
    /// upgrade slots, the endurance upgrade picker, button legend and its "select" command) and the carousel slot template.
    /// </summary>
    static void CarSelection(Transform root)
    {
        var manager = StartScenes.View(root, UILayers.Base, "CAR_SELECTION").AddComponent<CarSelectionManager>();
        RaceScene.Child(manager.gameObject, "content");
        manager.CarModelDataListAsset = CarModelDataList.Instance;
        manager.PlayerCarData = Resources.Load<CarData>("Race/PlayerCarData");
        manager.ShadowFixMaterial = new Material((Shader)null) { name = "shadow_fix" };
        manager.CarTemplateQuarter = Scenes.BuildAsset(() =>
        {
            var slot = new GameObject("slot", typeof(RectTransform));
            RaceScene.Child(slot, "holder");
            return slot;
        });
        manager.Full = manager.Half = manager.Quarter = Scenes.BuildAsset(() =>
        {
            var screen = new GameObject("PlayerScreen", typeof(RectTransform), typeof(CanvasGroup));
            var view = screen.AddComponent<CarSelectionViewModel>();
            view.Manager = manager;
            view.CarModelDataListAsset = CarModelDataList.Instance;
            view.CarModelContainer = RaceScene.Child(screen, "Cars");
            view.CarSelectionCamera = RaceScene.Child(screen, "Camera", typeof(Camera));
            view.DirectionaLight = RaceScene.Child(screen, "Light", typeof(Light)).GetComponent<Light>();
            view.UpgradeTemplate = RaceScene.Child(screen, "Upgrade", typeof(Animator)).AddComponent<CarSelectionUpgradeViewModel>();
            view.UpgradeTemplate.gameObject.SetActive(false);
            view.UpgradeContainer = screen.transform;
            view.UpgradeViewModelList = new List<CarSelectionUpgradeViewModel>();
            view.UpgradesAnimator = screen.AddComponent<Animator>();
            view.VictoryLockAnimator = view.UpgradesAnimator;
            view.ActionsRoot = screen.AddComponent<ScreenMappedActionsRoot>();
            view.ActionsLegendViewModel = screen.AddComponent<ScreenMappedLegendViewModel>();
            RaceScene.Child(screen, "EnduranceUpgrades", typeof(RewardsNewUpgradeEnduranceViewModel));
            // The "select" legend's command: the view's submit.
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"HandleSubmit\", \"KeyDisplayCommand\": \"select\"}",
                RaceScene.Child(screen, "Select").AddComponent<ScreenMappedAction>());
            return view;
        });
    }
}
