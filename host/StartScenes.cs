// The start scenes (splash, title, UI and the main menu scenes), as the engine would read them from the scene files (the host plays the engine's part): plain objects, blank art.
using System.Collections.Generic;
using System.Reflection;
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
        RaceScene.Audio(); // the music player, which UIStarter's Start plays the state's music on
        new GameObject("UIStarter").AddComponent<UIStarter>(); // the scene entry point: the state to open at launch and after a race
        new GameObject("ValidatePlayerItems").AddComponent<Branevia.HorizonChase.Misc.ValidatePlayerItems>(); // what a race left won unlocks
        new GameObject("LoadUIScene").AddComponent<LoadUIScene>();
        new GameObject("LoadSceneList").AddComponent<LoadSceneList>().OrderedList = new List<string>(MainScenes);
    }

    static void BuildUI(UnityEngine.SceneManagement.Scene scene)
    {
        var root = new GameObject("UIRoot").transform;
        root.gameObject.AddComponent<UIPreLoader>().Root = root;
        UIServices(root);

        View(root, UILayers.Base, "TITLE").AddComponent<TitleViewModel>();
        Popups(root);
        MenuScreens.Build(root);
        RaceScreens.Build(root);
        MapScenes.BuildScreens(root);
    }

    /// <summary>
    /// The UI scene's managers: input blocking on screen changes, the music player, the EventSystem with the game's input module, the
    /// button legends of each screen, the profile saved on pause, and the content downloads (live texts, what's new).
    /// </summary>
    static void UIServices(Transform root)
    {
        var blocker = new GameObject("DisableInputStateBased");
        blocker.SetActive(false); // its Awake reads the list
        // Back to the title: the key that went back must not claim the profile on the title at once.
        var delays = blocker.AddComponent<DisableInputStateBased>().DelayList;
        delays.Add(new DisableInputStateBased.TransitionDelay { From = "ANY", To = "TITLE", Delay = 0.5f });
        // Into car selection: the Return that picked the track or the race must not ready the car too.
        delays.Add(new DisableInputStateBased.TransitionDelay { From = "ANY", To = "CAR_SELECTION", Delay = 0.3f });
        // Onto the results: the board names its racers from 1.2 s on, and the key that would leave it waits for them.
        foreach (string results in new[] { "RESULTS", "RESULTS_CAMPAIGN" })
            delays.Add(new DisableInputStateBased.TransitionDelay { From = "ANY", To = results, Delay = 1.5f });
        // The season's popup closed: the strip beneath reads Return itself and must not play a race with the Return that closed it.
        delays.Add(new DisableInputStateBased.TransitionDelay { From = "LIVE_TRIALS_POPUP", To = Branevia.UI.Base.UIManager.NoState, Delay = 0.3f });
        blocker.SetActive(true);
        var events = new GameObject("EventSystem", typeof(EventSystem));
        events.AddComponent<HorizonInputModule>();
        events.AddComponent<InputModuleController>();

        var legends = new GameObject("ScreenMappedActions");
        legends.SetActive(false); // its PreLoad turns it on
        legends.transform.SetParent(root, false);
        legends.AddComponent<ScreenMappedActionsManager>().KeyDisplayForStates = new List<ScreenMappedActionsManager.StateKeyDisplayMapItem>();
        foreach (string state in new[]
        {
            "PLAYERCOUNT_SELECTION", "USER_LOGIN", "MODE_SELECTION", "CAMPAIGN_SELECTION", "CAMPAIGN", "TRACK_SELECTION",
            "TOURNAMENT_SELECTION", "TOURNAMENT", "ENDURANCE_SELECTION", "LIVE_TRIALS", "SEASON_SELECTION", "EXTRA_CAMPAIGN",
            "OPTIONS_GENERAL", "OPTIONS_CONTROLS", "OPTIONS_GRAPHICS", "OPTIONS_SOUND", "OPTIONS_EXTRAS", "CAMPAIGN_CUP", "ROOKIE_CAMPAIGN",
            "ROOKIE_CAMPAIGN_CUP",
        })
            Legends(legends, state, "select", "back");
        Legends(legends, "ENDURANCE", "select", "back", "abort_endurance");
        foreach (string state in new[] { "CREDITS_MENU", "ROOKIE_DRIVERS_LICENSE", "ROOKIE_DRIVERS_LICENSE_RECEIVE" })
            Legends(legends, state, "back");
        foreach (string state in new[] { "RESULTS", "RESULTS_CAMPAIGN" })
            Legends(legends, state, "next", "back");
        foreach (string state in new[] { "UNLOCK_CAR", "UNLOCK_SKIN", "REWARDS_NEW_UPGRADE", "UNLOCK_NEW_UPGRADE", "CUP_COMPLETED", "CUP_COMPLETED_SPECIAL", "CUP_PROGRESS" })
            Legends(legends, state, "next");
        // The popups and the screens that end a run: the unlock popups' confirm stays through the map's own state changes beneath them.
        foreach (string state in new[]
        {
            "UNLOCK_POPUP", "UNLOCK_POPUP_SPECIAL", "WHAT_IS_NEW", "SPECIAL_WHATS_NEW", "LIVE_TRIALS_POPUP", "TOURNAMENT_PODIUM", "ENDURANCE_PODIUM",
            "CAMPAIGN_COMPLETE", "CAMPAIGN_COMPLETE_GOLD", "ENDURANCE_DISQUALIFIED", "ENDURANCE_DEFEAT", "TOURNAMENT_DEFEAT",
        })
            Legends(legends, state, "confirm");

        new GameObject("AppPauseChecker").AddComponent<AppPauseChecker>();
        new GameObject("TakeScreenshot").AddComponent<TakeScreenshot>(); // F9 writes a picture of the screen
        var content = new GameObject("ContentUpdater");
        content.SetActive(false);
        var updater = content.AddComponent<ContentUpdater>();
        updater.Localization = content.AddComponent<LocalizationUpdater>();
        updater.WhatIsNew = content.AddComponent<WhatIsNewUpdater>();
        content.SetActive(true);
    }

    static void Legends(GameObject legends, string state, params string[] commands)
    {
        legends.GetComponent<ScreenMappedActionsManager>().KeyDisplayForStates.Add(
            new ScreenMappedActionsManager.StateKeyDisplayMapItem { StateName = state, Commands = new List<string>(commands) });
    }

    /// <summary>
    /// The popups with the data of each kind the game shows (title and text keys named after the kind, the commands its callers
    /// answer), and the confirm/cancel buttons their legends press: the generic popup, and the unlock popups over the map.
    /// </summary>
    static void Popups(Transform root)
    {
        const EPopupCommands Ask = EPopupCommands.ConfirmCancel, Tell = EPopupCommands.Confirm;
        var generic = View(root, UILayers.Popup, "POPUP_GENERIC");
        var data = generic.AddComponent<PopupGenericViewModel>().PopupData;
        foreach (EPopupType type in new[]
        {
            EPopupType.ExitGame, EPopupType.QuitGame, EPopupType.QuitTournament, EPopupType.QuitEndurance, EPopupType.RetryGame,
            EPopupType.ResetInputBinding, EPopupType.ControllerDisconnectedOtherPlayersEnduranceInsideMenu,
        })
            data.Add(Popup(type, Ask));
        foreach (EPopupType type in new[]
        {
            EPopupType.ReconfigurePlayers, EPopupType.WelcomeToEndurance, EPopupType.EnduranceMultiplayerEnter, EPopupType.EndurancePlayersNotInSave,
            EPopupType.EndurancePlayersTurnedToAI, EPopupType.NetworkErrorLiveTrials, EPopupType.TrackNotAvailable,
        })
            data.Add(Popup(type, Tell));
        // A new resolution stays only when confirmed: the countdown's end cancels, which rolls it back.
        var resolution = Popup(EPopupType.Resolution, Ask);
        resolution.ShowCountdown = true;
        resolution.CountdownSeconds = 15f;
        data.Add(resolution);
        PopupButtons(generic, "confirm", "Confirm", "cancel", "Cancel");
        // It takes the focus while shown, so its keys don't also reach the screen beneath (the focus goes back there after it).
        var focus = new GameObject("Focus", typeof(RectTransform), typeof(UnityEngine.UI.Button));
        focus.transform.SetParent(generic.transform, false);
        focus.AddComponent<ButtonStartsSelected>();

        var unlock = View(root, UILayers.OptionsUnlocksDefeat, "UNLOCK_POPUP");
        data = unlock.AddComponent<PopupUnlockEvent>().PopupData;
        foreach (EPopupType type in new[] { EPopupType.EventUnlockCup, EPopupType.EventUnlockBonus, EPopupType.FinalCityUnlocked, EPopupType.TournamentCupUnlocked })
            data.Add(Popup(type, Tell));
        PopupButtons(unlock, "confirm", "Confirm");
        var special = View(root, UILayers.OptionsUnlocksDefeat, "UNLOCK_POPUP_SPECIAL");
        data = special.AddComponent<PopupUnlockEventSpecial>().PopupData;
        foreach (EPopupType type in new[] { EPopupType.EnduranceUnlocked, EPopupType.TournamentUnlocked, EPopupType.LiveTrialsUnlocked, EPopupType.UnlockExtras, EPopupType.CheatEnabled })
            data.Add(Popup(type, Tell));
        PopupButtons(special, "confirm", "Confirm");
    }

    /// <summary>Keys named after the kind: ExitGame -> exit_game_title, exit_game_text.</summary>
    static PopupBaseViewModel.PopupGenericDataEntry Popup(EPopupType type, EPopupCommands commands)
    {
        string key = System.Text.RegularExpressions.Regex.Replace(type.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant();
        return new PopupBaseViewModel.PopupGenericDataEntry { Type = type, TitleLocalizationKey = key + "_title", TextLocalizationKey = key + "_text", Commands = commands };
    }

    /// <summary>The focused player's legend buttons of a screen: pairs of legend id and the view model's method it calls.</summary>
    static void PopupButtons(GameObject view, params string[] pairs)
    {
        var buttons = new GameObject("Buttons");
        buttons.transform.SetParent(view.transform, false);
        buttons.AddComponent<ScreenMappedActionsRoot>().TargetPlayer = ETargetPlayer.FocusedPlayer;
        for (int i = 0; i < pairs.Length; i += 2)
        {
            var button = new GameObject(pairs[i]);
            button.transform.SetParent(buttons.transform, false);
            var action = button.AddComponent<ScreenMappedAction>();
            action.KeyDisplayCommand = pairs[i];
            typeof(Branevia.UI.MVVM.CommandBinding).GetField("_methodName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(action, pairs[i + 1]);
        }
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
