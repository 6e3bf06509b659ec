// The start scenes (splash, title, UI and the main menu scenes), as the engine would read them from the scene files (the host plays the engine's part): plain objects, blank art.
using System.Collections.Generic;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base.Config;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

/// <summary>
/// What the scenes of the start chain hold (the scene files are not in the repository): the objects and the game's components
/// the chain uses, registered as scene builders of the engine stand-in. Used by the host and by the tests.
/// </summary>
public static class StartScenes
{
    /// <summary>Scenes the title's LoadSceneList loads after the UI; of what they hold, the chain uses the map's camera.</summary>
    public static readonly string[] MainScenes = { HorizonScene.Map, HorizonScene.CarSelection, HorizonScene.EmptyHolder };

    public static void Register()
    {
        Scenes.SetBuildOrder(HorizonScene.Splash, HorizonScene.Title, HorizonScene.UI);
        Scenes.Register(HorizonScene.Splash, BuildSplash);
        Scenes.Register(HorizonScene.Title, BuildTitle);
        Scenes.Register(HorizonScene.UI, BuildUI);
        MapScenes.Register();
        Scenes.Register(HorizonScene.EmptyHolder, scene => { });
    }

    static void BuildSplash(UnityEngine.SceneManagement.Scene scene)
    {
        var camera = new GameObject("UICamera", typeof(Camera));
        var splash = new GameObject("CustomSplash").AddComponent<CustomSplashScreen>();
        splash.SplashAnimator = splash.gameObject.AddComponent<Animator>();
        splash.UICamera = camera;
    }

    static void BuildTitle(UnityEngine.SceneManagement.Scene scene)
    {
        new GameObject("LoadUIScene").AddComponent<LoadUIScene>();
        new GameObject("LoadSceneList").AddComponent<LoadSceneList>().OrderedList = new List<string>(MainScenes);
    }

    static void BuildUI(UnityEngine.SceneManagement.Scene scene)
    {
        var root = new GameObject("UIRoot").transform;
        root.gameObject.AddComponent<UIPreLoader>().Root = root;
        root.gameObject.AddComponent<UIStarter>();
        new GameObject("DisableInputStateBased").AddComponent<DisableInputStateBased>();
        RaceScene.Audio(); // the music player, as the race scenes have it
        // The button legends (the ui helper's; here only so the car screen's and the globe's legends find it). Inactive: its PreLoad turns it on.
        var legends = RaceScene.Child(root.gameObject, "Legends");
        legends.SetActive(false);
        legends.AddComponent<ScreenMappedActionsManager>().KeyDisplayForStates = new List<ScreenMappedActionsManager.StateKeyDisplayMapItem>
        {
            new ScreenMappedActionsManager.StateKeyDisplayMapItem { StateName = "CAMPAIGN", Commands = new List<string> { "select", "back" } },
        };
        var events = new GameObject("EventSystem", typeof(EventSystem));
        events.AddComponent<HorizonInputModule>();

        View(root, UILayers.Base, "TITLE").AddComponent<TitleViewModel>();
        View(root, UILayers.Base, "PLAYERCOUNT_SELECTION");
        View(root, UILayers.Popup, "POPUP_GENERIC").AddComponent<PopupGenericViewModel>().PopupData.Add(
            new PopupBaseViewModel.PopupGenericDataEntry
            {
                Type = EPopupType.ExitGame, TitleLocalizationKey = "exit_game_title", TextLocalizationKey = "exit_game_text",
                Commands = EPopupCommands.ConfirmCancel,
            });
        MenuScreens.Build(root);
        RaceScreens.Build(root);
        MapScenes.BuildScreens(root);
    }

    /// <summary>A screen of the UI: shown by the UIManager in the given states of its layer.</summary>
    public static GameObject View(Transform parent, int layer, params string[] states)
    {
        var go = new GameObject(states[0]);
        go.transform.SetParent(parent, false);
        var configuration = go.AddComponent<ViewConfiguration>();
        configuration.Layer = layer;
        configuration.ShowOnStateList.AddRange(states);
        go.AddComponent<HorizonChaseView>();
        return go;
    }
}
