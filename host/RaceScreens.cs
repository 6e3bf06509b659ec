// The race screens of the UI scene, as the engine would read them from the scene file (the host plays the engine's part): plain objects, blank art.
using System;
using System.Reflection;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Bindings.Button;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The UI scene's race screens (loading, track name, gameplay HUD, results, rewards, podiums, endings).</summary>
public static class RaceScreens
{
    public static void Build(Transform root)
    {
        const int Base = UILayers.Base, Top = UILayers.OptionsUnlocksDefeat;
        Screen<LoadingViewModel>(root, Base, "LOADING");
        // One card for every mode: its view model shows the state of the mode once the race has loaded.
        Screen<TrackNameViewModel>(root, Base, "TRACK_NAME", "TRACK_NAME_TOURNAMENT", "TRACK_NAME_ENDURANCE");
        Gameplay(root);

        // The board in both results states; the online times beside it in the campaign's.
        GameObject results = Screen<ResultsBoardViewModel>(root, Base, "RESULTS", "RESULTS_CAMPAIGN");
        results.AddComponent<ResultsTitleViewModel>();
        Animators.ResultsBoard(results);
        Actions(results, ETargetPlayer.FocusedPlayer, "next:NextScreen", "back:BackToPodium");
        Online(Screen<ResultsOnlineViewModel>(root, Base, "RESULTS_CAMPAIGN"));

        Actions(Screen<RewardsScoreViewModel>(root, Base, "REWARDS_SCORE"), ETargetPlayer.FocusedPlayer, "next:Next", "retry:Retry", "go_to_map:LeaveToMap");
        // The total's count-up, shared by the one-player and the multiplayer score screens.
        var total = Screen<RewardsScoreTotalViewModel>(root, Base, "REWARDS_SCORE", "REWARDS_SCORE_MULTIPLAYER").GetComponent<RewardsScoreTotalViewModel>();
        foreach (string trophy in new[] { "trophy_1st", "trophy_2nd", "trophy_3rd", "trophy_qualified", "trophy_any" })
            total.TrophyList.Add(Child(total.gameObject, trophy));
        // The player's coins, counting up as the score's total lands.
        Screen<CoinCountViewModel>(root, Base, "REWARDS_SCORE", "REWARDS_SCORE_MULTIPLAYER");
        Multiplayer(Screen<RewardsMultiplayerController>(root, Base, "REWARDS_SCORE_MULTIPLAYER"), total);
        StartScenes.View(root, Base, "REWARDS_NEW_CAR");
        Actions(Screen<RewardsNewUpgradeViewModel>(root, Base, "REWARDS_NEW_UPGRADE"), ETargetPlayer.FocusedPlayer, "next:Next");
        UpgradeList(Screen<RewardsSelectUpgradeViewModel>(root, Base, "REWARDS_SELECT_UPGRADE"));
        // The cup's screens share its background and its trophy counts.
        GameObject cup = Screen<CupCompleteBackgroundViewModel>(root, Top, "CUP_COMPLETED", "CUP_COMPLETED_SPECIAL", "CUP_PROGRESS");
        cup.GetComponent<CupCompleteBackgroundViewModel>().BackgroundMaterial = Child(cup, "background", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        cup.AddComponent<CupTrophiesViewModel>();
        Actions(Screen<CupCompleteViewModel>(root, Top, "CUP_COMPLETED", "CUP_COMPLETED_SPECIAL"), ETargetPlayer.FocusedPlayer, "next:Next");
        Actions(Screen<CupProgressViewModel>(root, Top, "CUP_PROGRESS"), ETargetPlayer.FocusedPlayer, "next:Next");

        StartScenes.View(root, Top, "UNLOCK_BG");
        Actions(Screen<RewardsNewUpgradeViewModel>(root, Top, "UNLOCK_NEW_UPGRADE"), ETargetPlayer.FocusedPlayer, "next:Next");
        UpgradeList(Screen<RewardsSelectUpgradeViewModel>(root, Top, "UNLOCK_SELECT_UPGRADE"));
        foreach (GameObject reveal in new[] { Screen<RewardsNewCarViewModel>(root, Top, "UNLOCK_CAR"), Screen<RewardsNewSkinViewModel>(root, Top, "UNLOCK_SKIN") })
        {
            CarReveal(reveal);
            Actions(reveal, ETargetPlayer.FocusedPlayer, "next:NextScreen");
        }
        // The tutorial's kind (its private TutorialPopupType: score, trophy, bonus race) in the order of the states.
        string[] tutorials = { "TUTORIAL_SCORE", "TUTORIAL_SCORE_PRO", "TUTORIAL_BONUS" };
        for (int i = 0; i < tutorials.Length; i++)
            RaceScene.Set(Screen<TutorialPopupGenericViewModel>(root, Top, tutorials[i]).GetComponent<TutorialPopupGenericViewModel>(), "_type", i);

        // Over the endurance series' menu when the race just run disqualified the player: its subtitle, and back to the modes.
        Actions(Screen<MultiRacePodiumRacesViewModel>(root, Top, "ENDURANCE_DISQUALIFIED"), ETargetPlayer.FocusedPlayer, "confirm:BackToMainMenu");
        // One podium for both series (its title tells which): the three places, the way back to the menu.
        GameObject podium = Screen<PodiumViewModel>(root, Base, "TOURNAMENT_PODIUM", "ENDURANCE_PODIUM");
        podium.AddComponent<PodiumTitleViewModel>();
        podium.AddComponent<MultiRacePodiumRacesViewModel>();
        var places = podium.GetComponent<PodiumViewModel>();
        places.PodiumFirstPlayer = Child(podium, "first", typeof(RectTransform)).AddComponent<PodiumPlayerViewModel>();
        places.PodiumSecondPlayer = Child(podium, "second", typeof(RectTransform)).AddComponent<PodiumPlayerViewModel>();
        places.PodiumThirdPlayer = Child(podium, "third", typeof(RectTransform)).AddComponent<PodiumPlayerViewModel>();
        Actions(podium, ETargetPlayer.FocusedPlayer, "confirm:BackToMainMenu");
        // A series lost (no player in the top three), in place of the ending it follows (MultiRaceEndingManager.Proceed): its title,
        // and the same way back to the menu as the podium's.
        GameObject endurance = Screen<EnduranceDefeatTitleViewModel>(root, Base, "ENDURANCE_DEFEAT");
        Actions(Screen<MultiRacePodiumRacesViewModel>(root, Base, "TOURNAMENT_DEFEAT"), ETargetPlayer.FocusedPlayer, "confirm:BackToMainMenu");
        Actions(endurance.AddComponent<MultiRacePodiumRacesViewModel>().gameObject, ETargetPlayer.FocusedPlayer, "confirm:BackToMainMenu");
        GameObject complete = Screen<CampaignCompleteViewModel>(root, Base, "CAMPAIGN_COMPLETE");
        complete.AddComponent<CampaignCompletePercentageViewModel>();
        Actions(complete, ETargetPlayer.FocusedPlayer, "confirm:BackToMenu");
        Actions(Screen<CampaignCompleteSpecialViewModel>(root, Base, "CAMPAIGN_COMPLETE_GOLD"), ETargetPlayer.FocusedPlayer, "confirm:BackToMenu");
        Animators.Credits(Screen<CreditsViewModel>(root, Base, "CREDITS_ENDING"));
        Actions(Screen<EndingCutsceneViewModel>(root, Base, "ENDING_CUTSCENE"), ETargetPlayer.FocusedPlayer, "skip:Skip");
    }

    /// <summary>
    /// The race's screen: the HUD manager with one HUD per screen size (full, half, quarter), each with its animator, its pause
    /// menu's actions for the player it belongs to (resume, quick restart, options, quit; retry where the mode offers it) and their key legend.
    /// </summary>
    static void Gameplay(Transform root)
    {
        GameObject gameplay = StartScenes.View(root, UILayers.Base, "GAMEPLAY");
        var hud = gameplay.AddComponent<HudManager>();
        hud.TempUiManager = gameplay.AddComponent<TempUIObjectsManager>();
        hud.TemplateFull = Hud(gameplay, "hud_full");
        hud.TemplateHalf = Hud(gameplay, "hud_half");
        hud.TemplateQuarter = Hud(gameplay, "hud_quarter");
    }

    static PlayerHudViewModel Hud(GameObject parent, string name)
    {
        GameObject go = Child(parent, name, typeof(RectTransform), typeof(Animator));
        var hud = go.AddComponent<PlayerHudViewModel>();
        // Hidden until the HUD's animator shows it for the player who paused.
        GameObject pause = Child(go, "pause_menu");
        pause.SetActive(false);
        Animators.PlayerHud(go);
        Actions(pause, ETargetPlayer.PlayerOne, "resume:ResumeGame", "quick_restart:QuickRetry");
        // One under the other, up/down move between them; the menu opens on Resume each time it shows.
        string[] buttons = { "ResumeGame", "RetryGame", "ShowOptions", "QuitGame" };
        for (int i = 0; i < buttons.Length; i++)
        {
            GameObject button = Child(pause, buttons[i], typeof(Button));
            button.transform.localPosition = new Vector3(0f, -100f * i, 0f);
            RaceScene.Set(button.AddComponent<SubmitBinding>(), "_methodName", buttons[i]);
            if (i == 0)
                button.AddComponent<ButtonStartsSelected>();
            if (i == 1)
                RaceScene.Set(button.AddComponent<Branevia.UI.MVVM.Bindings.GameObject.ActiveBinding>(), "_bindingProperty", "ShowRetryButton");
        }
        hud.ActionsLegendViewModel = Child(go, "legend").AddComponent<ScreenMappedLegendViewModel>();
        return hud;
    }

    /// <summary>The times list: its scroll view with its content, the row templates, the ghost's row and the ellipsis.</summary>
    static void Online(GameObject screen)
    {
        var online = screen.GetComponent<ResultsOnlineViewModel>();
        GameObject scroll = Child(screen, "times", typeof(RectTransform), typeof(ScrollRect));
        GameObject content = Child(scroll, "content", typeof(RectTransform));
        online.PlayerTemplate = Row(content, "player");
        online.OtherTemplate = Row(content, "other");
        online.Ghost = Row(screen, "ghost");
        online.Ellipsis = Child(content, "ellipsis");
    }

    /// <summary>A times row: time, name, place, pictures, and a background per player colour (blue, red, green, pink).</summary>
    static GhostSelectionButton Row(GameObject parent, string name)
    {
        var row = Child(parent, name, typeof(RectTransform)).AddComponent<GhostSelectionButton>();
        row.Time = Child(row.gameObject, "Time", typeof(Text)).GetComponent<Text>();
        row.Name = Child(row.gameObject, "Name", typeof(Text)).GetComponent<Text>();
        row.Position = Child(row.gameObject, "Position", typeof(Text)).GetComponent<Text>();
        row.PlayerPicture = Child(row.gameObject, "Picture", typeof(RawImage)).GetComponent<RawImage>();
        row.CarPicture = Child(row.gameObject, "Car", typeof(RawImage)).GetComponent<RawImage>();
        row.PlayerBg = Child(row.gameObject, "Bg", typeof(Image)).GetComponent<Image>();
        for (int colour = 0; colour < 4; colour++) row.PlayerColorSprites.Add(Resources.Load<Sprite>("UI/player_bg_" + colour));
        return row;
    }

    static void Multiplayer(GameObject screen, RewardsScoreTotalViewModel total)
    {
        var controller = screen.GetComponent<RewardsMultiplayerController>();
        controller.ScoreTotalViewModel = total;
        controller.ViewModelContainer = Child(screen, "players", typeof(RectTransform), typeof(HorizontalLayoutGroup)).transform;
        controller.LayoutGroup = controller.ViewModelContainer.GetComponent<HorizontalLayoutGroup>();
        // The row template, its width laid out by the row's LayoutElement; hidden, its copies are the players' rows.
        controller.Template = Child(controller.ViewModelContainer.gameObject, "player", typeof(RectTransform), typeof(LayoutElement)).AddComponent<RewardsMultiplayerViewModel>();
        foreach (string trophy in new[] { "trophy_1st", "trophy_2nd", "trophy_3rd" })
            controller.Template.TrophyList.Add(Child(controller.Template.gameObject, trophy).transform);
        controller.Template.gameObject.SetActive(false);
    }

    /// <summary>
    /// The upgrades offered, as toggles of a group listed side by side under the screen's panel; Return on one chooses it (the others
    /// not interactable then), again confirms it, and the cancel key takes the choice back.
    /// </summary>
    static void UpgradeList(GameObject screen)
    {
        GameObject panel = Child(screen, "panel", typeof(ToggleGroup)); // the first child, where the view model finds the list
        Actions(screen, ETargetPlayer.FocusedPlayer, "cancel:CancelSelection");
        GameObject list = Child(panel, "upgrade_list", typeof(RectTransform), typeof(HorizontalLayoutGroup));
        var binding = list.AddComponent<CollectionBinding>();
        RaceScene.Set(binding, "_bindingProperty", "Upgrades");
        binding.ItemPrefab = Child(list, "upgrade", typeof(RectTransform), typeof(Toggle));
        binding.InjectDataObjects = true;
        RaceScene.Set(binding.ItemPrefab.AddComponent<SubmitBinding>(), "_methodName", "SelectThis");
        RaceScene.Set(binding.ItemPrefab.AddComponent<InteractiveBinding>(), "_bindingProperty", "Upgrades.ToggleInteractable");
    }

    /// <summary>Where the new car's model is put and the camera that shows it.</summary>
    static void CarReveal(GameObject screen)
    {
        var model = new GameObject("car_model");
        model.transform.SetParent(screen.transform, false);
        var camera = Child(screen, "camera", typeof(Camera)).transform;
        foreach (Component vm in screen.GetComponents<Branevia.UI.MVVM.ViewModel>())
        {
            RaceScene.Set(vm, "CarModelParent", model);
            RaceScene.Set(vm, "CameraTransform", camera);
            RaceScene.Set(vm, "ShadowMaterial", new Material((Shader)null) { name = "shadow" });
        }
    }

    /// <summary>Key-mapped actions ("command:Method") of a screen, for the given player.</summary>
    static void Actions(GameObject parent, ETargetPlayer player, params string[] actions)
    {
        parent.AddComponent<ScreenMappedActionsRoot>().TargetPlayer = player;
        foreach (string action in actions)
        {
            string[] parts = action.Split(':');
            var mapped = Child(parent, parts[0]).AddComponent<ScreenMappedAction>();
            mapped.KeyDisplayCommand = parts[0];
            RaceScene.Set(mapped, "_methodName", parts[1]);
        }
    }

    static GameObject Screen<T>(Transform root, int layer, params string[] states) where T : Component
    {
        GameObject screen = StartScenes.View(root, layer, states);
        screen.AddComponent<RectTransform>();
        screen.AddComponent<T>();
        return screen;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
