// The menu screens of the UI scene, as the engine would read them from the scene file (the host plays the engine's part): plain objects, blank art.
using System;
using System.Collections.Generic;
using System.Reflection;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.UI;
using Branevia.Pattern.Singleton;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Bindings.Button;
using Branevia.UI.MVVM.Bindings.Text;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The UI scene's menu screens (player count, login, modes and their selection screens, options, credits, what's new, video):
/// each screen with its view models, the buttons whose select/submit bindings call them, the legend actions (ScreenMappedAction)
/// its keys run, the labels that show its values, and the child objects and serialized fields its code reads.
/// </summary>
public static class MenuScreens
{
    public static void Build(Transform root)
    {
        // The canvas the screens sit on, and the add-on content owner the campaign picker asks.
        root.gameObject.AddComponent<UICanvasViewModel>();
        new GameObject("ExtraContentManager").AddComponent<ExtraContentManager>();

        GameObject count = Screen(root, UILayers.Base, "PLAYERCOUNT_SELECTION");
        var players = count.AddComponent<PlayerSelectionViewModel>();
        players.Single = Button(count, "Single", "SelectSinglePlayer", starts: true);
        players.Multi = Button(count, "Multi", "SelectMultiplayer");
        Bind<SetFocusBinding>(players.Multi, "{\"_bindingProperty\":\"SelectMultiplayerButtonBinding\"}");
        Label(count, "Description", "SelectedGameModeDescription");
        Legend(count, "back", "ShowPrevious", "UICanvasViewModel");

        GameObject login = Screen(root, UILayers.UserLogin, "USER_LOGIN");
        var users = login.AddComponent<UserLoginViewModel>();
        users.DeviceTemplate = Template<UserLoginDeviceViewModel>(login, "Device");
        Label(users.DeviceTemplate.gameObject, "Label", "DeviceName");
        users.UserTemplate = Template<UserLoginUserViewModel>(login, "User");
        Child(users.UserTemplate.gameObject, "Name", typeof(InputField));
        Label(users.UserTemplate.gameObject, "Label", "Name");

        GameObject modes = Screen(root, UILayers.Base, "MODE_SELECTION");
        modes.AddComponent<ModeSelectionViewModel>();
        // Selecting a mode picks it and shows its description; submit starts it.
        foreach (var mode in new[] { "WorldTour", "Tournament", "Endurance", "LiveTrials" })
        {
            GameObject button = Button(modes, mode, "StartGameMode", "Select" + mode);
            Bind<SelectBinding>(button, "{\"_methodName\":\"UICanvasViewModel.Set" + (mode == "WorldTour" ? "Campaign" : mode) + "\"}");
            Bind<SetFocusBinding>(button, "{\"_bindingProperty\":\"Focus" + mode + "\"}");
            if (mode == "LiveTrials")
            {
                // Shown as the menu says; the pad's bumpers and triggers held together hide or show it again.
                Bind<Branevia.UI.MVVM.Bindings.GameObject.ActiveBinding>(button, "{\"_bindingProperty\":\"ShowLiveTrials\"}");
                new GameObject("LiveTrialsHide").AddComponent<LiveTrialsHide>().LiveTrialButton = button;
            }
        }
        GameObject optionsButton = Button(modes, "Options", "ShowOptions", "UICanvasViewModel.SetOptionsDescription");
        Bind<SetFocusBinding>(optionsButton, "{\"_bindingProperty\":\"FocusOptions\"}");
        Button(modes, "Quit", "QuitApplication", "UICanvasViewModel.SetQuitDescription");
        Label(modes, "Description", "SelectedGameModeDescription");
        Label(modes, "UserName", "UserName");
        Legend(modes, "back", "ShowPrevious", "UICanvasViewModel");
        Legend(modes, "what_is_new_button", "ShowWhatIsNew");
        var cheats = Child(modes, "Cheats").AddComponent<CheatsController>();
        cheats.UnlockAllCarsCombo.AddRange(Keys("UUDD"));
        cheats.UnlockAllGameModesCombo.AddRange(Keys("LLRR"));
        cheats.UnlockAllExtrasCombo.AddRange(Keys("UDUD"));
        cheats.UnlockAllWorldTourCombo.AddRange(Keys("LRLR"));
        cheats.UnlockAllUpgradesCombo.AddRange(Keys("URDL"));
        cheats.UnlockEverythingCombo.AddRange(Keys("DDUU")); // none begins another: the first full match fires

        GameObject campaigns = Screen(root, UILayers.Base, "CAMPAIGN_SELECTION");
        var picker = campaigns.AddComponent<CampaignSelectionManager>();
        picker.WorldTour = Campaign(campaigns, "WorldTour", 0);
        picker.Extra01 = Campaign(campaigns, "SummerVibes", 1);
        picker.Extra02 = Campaign(campaigns, "RookieSeries", 2);
        picker.ComingSoon = Campaign(campaigns, "ComingSoon", 3);
        Legend(campaigns, "back", "ReturnToModeSelection");

        // Difficulty first, then the cups of that difficulty with their races.
        GameObject tournaments = Screen(root, UILayers.Base, "TOURNAMENT_SELECTION");
        tournaments.AddComponent<TournamentDifficultyViewModel>();
        ModeTitle(tournaments);
        // Selecting a level shows its description, or what opens it while it is locked.
        foreach (var level in new[] { "Easy", "Medium", "Hard" })
            Bind<SetFocusBinding>(Button(tournaments, level, "Select" + level + "Difficulty", "UICanvasViewModel." + (level == "Easy" ? "SetTournament" : "SelectTournament" + level)),
                "{\"_bindingProperty\":\"Select" + level + "\"}");
        Label(tournaments, "Description", "SelectedGameModeDescription");
        Legend(tournaments, "back", "ShowPrevious", "UICanvasViewModel");

        GameObject tournament = Screen(root, UILayers.Base, "TOURNAMENT");
        tournament.AddComponent<TournamentSelectorViewModel>();
        tournament.AddComponent<TournamentRacesViewModel>();
        Animators.TournamentRaces(tournament);
        ModeTitle(tournament);
        Label(tournament, "CupName", "SelectedCupCompoundName");
        // What opens the cup, shown while it is locked.
        Bind<Branevia.UI.MVVM.Bindings.GameObject.ActiveBinding>(Label(tournament, "UnlockCondition", "UnlockCondition").gameObject, "{\"_bindingProperty\":\"Locked\"}");
        Collection(tournament, "Cups", "CupDataList", "SelectCup");
        Collection(tournament, "Races", "RaceDataList", null, "RaceName");
        Legend(tournament, "select", "StartTournament");
        Legend(tournament, "back", "Back");

        GameObject endurances = Screen(root, UILayers.Base, "ENDURANCE_SELECTION");
        endurances.AddComponent<EnduranceSelectorViewModel>();
        ModeTitle(endurances);
        GameObject length = Collection(endurances, "Endurances", "EndurancesDataList", "Select", "DifficultyName");
        length.transform.parent.gameObject.AddComponent<VerticalLayoutGroup>(); // one under the other
        Bind<SetFocusBinding>(length, "{\"_bindingProperty\":\"EndurancesDataList.SetFocus\"}");
        Legend(endurances, "back", "Back");

        GameObject endurance = Screen(root, UILayers.Base, "ENDURANCE");
        endurance.AddComponent<EnduranceRacesViewModel>();
        ModeTitle(endurance);
        GameObject card = Collection(endurance, "Series", "RaceDataList", null, "RaceName");
        card.AddComponent<LayoutElement>().preferredWidth = 200;
        // The strip lays its cards out in a row and scrolls to the next race once they are laid out.
        card.transform.parent.gameObject.AddComponent<HorizontalLayoutGroup>();
        card.transform.parent.gameObject.AddComponent<UIEnduranceList>().InitialDelay = 0.5f;
        Legend(endurance, "select", "GoToRace");
        Legend(endurance, "back", "BackToMenu");
        Legend(endurance, "abort_endurance", "AbortEndurance");

        GameObject loading = Screen(root, UILayers.Base, "LIVE_TRIALS_LOADING");
        loading.AddComponent<LiveTrialLoadingViewModel>();
        Label(loading, "Dots", "DotsText");

        // The race panel on the screen, the strip of the season's races (its own view model, enabled after the panel's) below it.
        GameObject trials = Screen(root, UILayers.Base, "LIVE_TRIALS");
        trials.AddComponent<LiveTrialTitleViewModel>();
        Ghosts(trials, trials.AddComponent<LiveTrialMainTrackViewModel>());
        Label(trials, "RaceName", "RaceName");
        Label(trials, "TotalScore", "TotalScore");
        GameObject trialTracks = Child(trials, "Tracks", typeof(LiveTrialTracksViewModel));
        Collection(trialTracks, "List", "Tracks", "OnThisSelected");
        Legend(trialTracks, "back", "ReturnToModeSelection");
        Legend(trials, "show_friends", "ShowFriends");
        Legend(trials, "show_global", "ShowGlobal");
        Legend(trials, "show_prize_button", "ShowPrizes");

        GameObject welcome = Screen(root, UILayers.OptionsUnlocksDefeat, "LIVE_TRIALS_POPUP");
        welcome.AddComponent<LiveTrialPopupViewModel>();
        Label(welcome, "Title", "TitleText");
        Legend(welcome, "confirm", "Confirm");

        GameObject seasons = Screen(root, UILayers.Base, "SEASON_SELECTION");
        seasons.AddComponent<SeasonSelectionViewModel>();
        Collection(seasons, "Seasons", "SeasonsToShow", "ConfirmSeason", "DisplayText");
        Legend(seasons, "back", "ReturnToModeSelection");

        GameObject extra = Screen(root, UILayers.Base, "EXTRA_CAMPAIGN");
        Ghosts(extra, extra.AddComponent<ExtraCampaignViewModel>());
        Label(extra, "RaceName", "RaceName");
        GameObject extraTracks = Child(extra, "Tracks");
        extraTracks.AddComponent<ExtraCampaignTracksViewModel>().TrackParent = extraTracks.GetComponent<RectTransform>();
        Legend(extraTracks, "select", "PlayRace"); // the strip's, which plays its race once (Return reaches the strip too)
        Collection(extraTracks, "List", "Tracks", "OnThisSelected");
        Legend(extraTracks, "back", "ReturnToModeSelection");
        Legend(extra, "show_friends", "ShowFriends");
        Legend(extra, "show_global", "ShowGlobal");
        Legend(extra, "show_prize_button", "ShowPrizes");

        // One screen per rookie state: moving between them disables one and enables the other (the view model's licence key).
        foreach (string state in new[] { "ROOKIE_CAMPAIGN", "ROOKIE_CAMPAIGN_CUP" })
        {
            GameObject rookie = Screen(root, UILayers.Base, state);
            var rookieGlobe = rookie.AddComponent<RookieCampaignViewModel>();
            rookieGlobe.GlobeDefaultMesh = new Mesh { name = "globe" };
            rookieGlobe.GlobeRookieMesh = new Mesh { name = "globe_rookie" };
            Legend(rookie, "drivers_license_button", "ShowPrize");
            Legend(rookie, "back", "ShowPrevious", "UICanvasViewModel");
        }
        GameObject license = Screen(root, UILayers.OptionsUnlocksDefeat, "ROOKIE_DRIVERS_LICENSE", "ROOKIE_DRIVERS_LICENSE_RECEIVE");
        license.AddComponent<RookieDriversLicenseViewModel>();
        Label(license, "Name", "Name");
        Legend(license, "back", "CloseDriversLicense");

        const int options = UILayers.OptionsUnlocksDefeat;
        GameObject menu = Screen(root, options, "OPTIONS_GENERAL", "OPTIONS_CONTROLS", "OPTIONS_GRAPHICS", "OPTIONS_SOUND", "OPTIONS_EXTRAS");
        menu.name = "OPTIONS";
        var optionsMenu = menu.AddComponent<OptionsMenuViewModel>();
        Legend(menu, "back", "Hide");
        // The category tabs: each toggle shows its state; the bumpers (Page Up/Down on the keyboard) step through them.
        var tabs = Child(menu, "Tabs").AddComponent<NavigableStateToggleGroup>();
        foreach (var tab in new[] { "GENERAL", "CONTROLS", "GRAPHICS", "SOUND", "EXTRAS" })
        {
            tabs.Members.Add(Child(tabs.gameObject, tab, typeof(Toggle)).GetComponent<Toggle>());
            tabs.Members[tabs.Members.Count - 1].navigation = new Navigation(); // the group takes the focus, not its toggles
            tabs.States.Add("OPTIONS_" + tab);
        }
        // The menu opens on the tabs; the extras tab is there only while the menu doesn't hide it.
        tabs.gameObject.AddComponent<ButtonStartsSelected>();
        Bind<Branevia.UI.MVVM.Bindings.GameObject.ActiveBinding>(tabs.Members[4].gameObject, "{\"_bindingProperty\":\"HideExtrasOptions\",\"_inverse\":true}");
        tabs.DefaultSelection = tabs.Members[0];
        tabs.WrapNavigation = true;
        tabs.PreviousButton = new InputButton { Button = InputControlType.LeftBumper, KeyboardKey = Key.PageUp };
        tabs.NextButton = new InputButton { Button = InputControlType.RightBumper, KeyboardKey = Key.PageDown };
        optionsMenu.NavigableStateToggle = tabs;
        Button(menu, "Credits", "ShowCredits").transform.localPosition = new Vector3(-400f, 0f, 0f); // beside the tabs
        OptionItems(Screen(root, options, "OPTIONS_GENERAL", typeof(GeneralOptionsViewModel)));
        // Controls: the players under the tabs (pick one to see and rebind its inputs; the entry calls its own player, not the one
        // the screen shows), and beside them the chosen one's device (submit listens for the device to assign), options and bindings.
        GameObject controls = Screen(root, options, "OPTIONS_CONTROLS", typeof(ControlsOptionsViewModel));
        GameObject entries = Collection(controls, "Players", "Players", "Players.SelectPlayer", "PlayerAndDeviceName").transform.parent.gameObject;
        entries.AddComponent<VerticalLayoutGroup>();
        entries.transform.localPosition = new Vector3(0f, -100f, 0f);
        // The chosen player's panel, shown only while one is chosen (its reset legend calls the player the screen injects).
        GameObject chosen = Child(controls, "Player");
        var device = Bind<InputDeviceOptionsItemBinding>(Child(chosen, "Device", typeof(Button), typeof(Animator)), "{\"_bindingProperty\":\"CurrentPlayer\"}");
        device.BumperController = tabs;
        device.transform.localPosition = new Vector3(400f, -100f, 0f);
        Animators.InputBindingItem(device.gameObject);
        OptionItems(chosen, "Items", null, new Vector3(400f, -200f, 0f));
        OptionItems(chosen, "InputBindings", tabs, new Vector3(400f, -400f, 0f));
        Legend(chosen, "reset_bindings", "ResetBindings");
        Bind<Branevia.UI.MVVM.Bindings.GameObject.ActiveBinding>(chosen, "{\"_bindingProperty\":\"IsPlayerSelected\"}");
        OptionItems(Screen(root, options, "OPTIONS_GRAPHICS", typeof(GraphicsOptionsViewModel)));
        OptionItems(Screen(root, options, "OPTIONS_SOUND", typeof(SoundOptionsViewModel)));
        OptionItems(Screen(root, options, "OPTIONS_EXTRAS", typeof(ExtrasOptionsViewModel)));

        GameObject credits = Screen(root, options, "CREDITS_MENU");
        credits.AddComponent<Animator>();
        credits.AddComponent<CreditsViewModel>();
        Animators.Credits(credits);
        Legend(credits, "back", "Back");

        GameObject news = Screen(root, options, "WHAT_IS_NEW");
        news.AddComponent<WhatIsNewViewModel>();
        Label(news, "Title", "TitleText");
        Label(news, "Description", "DescriptionText");
        Legend(news, "confirm", "Confirm");
        GameObject special = Screen(root, options, "SPECIAL_WHATS_NEW");
        special.AddComponent<SpecialWhatIsNewViewModel>();
        Legend(special, "confirm", "Confirm");

        GameObject video = Screen(root, UILayers.Base, "VIDEO_PLAYER");
        RaceScene.Set(video.AddComponent<VideoPlayerViewModel>(), "_videoPlayer", Child(video, "Video", typeof(VideoPlayer)).GetComponent<VideoPlayer>());
    }

    static GameObject Screen(Transform root, int layer, string state, Type viewModel)
    {
        GameObject screen = Screen(root, layer, state);
        screen.AddComponent(viewModel);
        return screen;
    }

    static GameObject Screen(Transform root, int layer, params string[] states)
    {
        GameObject screen = StartScenes.View(root, layer, states);
        screen.AddComponent<RectTransform>();
        screen.AddComponent<ScreenMappedActionsRoot>();
        return screen;
    }

    /// <summary>A child with a RectTransform and the given components.</summary>
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        foreach (Type type in components)
            child.AddComponent(type);
        return child;
    }

    /// <summary>A component with its serialized fields as the scene file holds them (JSON of the engine's serializer).</summary>
    static T Bind<T>(GameObject owner, string json) where T : Component
    {
        T component = owner.AddComponent<T>();
        JsonUtility.FromJsonOverwrite(json, component);
        return component;
    }

    /// <summary>A menu button: submit (and click) call the view model's method, select calls another.</summary>
    static GameObject Button(GameObject screen, string name, string submit, string select = null, bool starts = false)
    {
        // One under the other, so that up/down move between them.
        int index = screen.GetComponentsInChildren<Button>(true).Length;
        GameObject button = Child(screen, name, typeof(Button));
        button.transform.localPosition = new Vector3(0f, -100f * index, 0f);
        Bind<SubmitBinding>(button, "{\"_methodName\":\"" + submit + "\"}");
        Bind<ClickBinding>(button, "{\"_methodName\":\"" + submit + "\"}");
        if (select != null)
            Bind<SelectBinding>(button, "{\"_methodName\":\"" + select + "\"}");
        if (starts)
            button.AddComponent<ButtonStartsSelected>();
        Label(button, "Label", null).text = name;
        return button;
    }

    /// <summary>A text showing a view model value (or a fixed caption when no property is named).</summary>
    static Text Label(GameObject parent, string name, string property)
    {
        GameObject label = Child(parent, name, typeof(Text));
        if (property != null)
            Bind<TextBinding>(label, "{\"_bindingProperty\":\"" + property + "\"}");
        return label.GetComponent<Text>();
    }

    /// <summary>A button legend's action: the legend's key runs the method while the screen's state is on top.</summary>
    static void Legend(GameObject screen, string command, string method, string owner = null)
    {
        var action = Bind<ScreenMappedAction>(Child(screen, "legend_" + command), "{\"_methodName\":\"" + (owner == null ? method : owner + "." + method) + "\"}");
        action.KeyDisplayCommand = command;
    }

    /// <summary>An inactive item the screen clones.</summary>
    static T Template<T>(GameObject parent, string name) where T : Component
    {
        GameObject item = Child(parent, name);
        item.SetActive(false);
        return item.AddComponent<T>();
    }

    /// <summary>A list bound to a view model collection; returns its item template (a button calling the item's method, if any).</summary>
    static GameObject Collection(GameObject screen, string name, string property, string submit, string label = null)
    {
        GameObject list = Child(screen, name);
        GameObject item = Child(list, "Item", typeof(Button));
        if (submit != null)
            Bind<SubmitBinding>(item, "{\"_methodName\":\"" + submit + "\"}");
        item.SetActive(false);
        var binding = Bind<CollectionBinding>(list, "{\"_bindingProperty\":\"" + property + "\"}");
        binding.ItemPrefab = item;
        binding.InjectDataObjects = true;
        if (label != null)
            Label(item, label, property + "." + label);
        return item;
    }

    /// <summary>
    /// The list of an options tab: each row shows the option's name and, by the option's kind, a left/right chooser, a dotted
    /// slider or a dropdown; left/right on the selected control change the value.
    /// </summary>
    static void OptionItems(GameObject screen, string property = "Items", NavigableStateToggleGroup tabs = null, Vector3? at = null)
    {
        GameObject item = Collection(screen, property, property, null, "Name");
        // Under the tabs, rows one under the other, so that down moves from them through the rows' controls (the row itself takes no focus).
        item.transform.parent.localPosition = at ?? new Vector3(0f, -100f, 0f);
        item.transform.parent.gameObject.AddComponent<VerticalLayoutGroup>();
        item.GetComponent<Button>().navigation = new Navigation();
        var kinds = Bind<GenericOptionsItemBinding>(item, "{\"_bindingProperty\":\"" + property + ".<object>\"}");
        // An input's binding listens for the next key or button on submit, the tabs held still meanwhile.
        var binding = Child(item, "Binding", typeof(Button), typeof(Animator), typeof(InputBindingOptionsItemBinding)).GetComponent<InputBindingOptionsItemBinding>();
        binding.BumperController = tabs;
        Animators.InputBindingItem(binding.gameObject);
        // The chooser and the slider take left/right for their value: their navigation is vertical only, so the focus stays on the row;
        // the dropdown's too, as on the other rows.
        GameObject chooser = Child(item, "LeftRight", typeof(Button), typeof(Animator), typeof(LeftRightOptionsItemBinding));
        GameObject slider = Child(item, "Slider", typeof(Button), typeof(Animator), typeof(DottedSliderOptionsItemBinding));
        GameObject dropdown = Child(item, "Dropdown", typeof(Dropdown), typeof(DropdownOptionsItemBinding));
        chooser.GetComponent<Button>().navigation = slider.GetComponent<Button>().navigation = dropdown.GetComponent<Dropdown>().navigation = new Navigation { mode = Navigation.Mode.Vertical };
        kinds.TargetBindings = new GenericOptionsItemBinding.OptionsItemDictionary
        {
            [EOptionsItemType.LeftRight] = chooser.GetComponent<LeftRightOptionsItemBinding>(),
            [EOptionsItemType.DottedSlider] = slider.GetComponent<DottedSliderOptionsItemBinding>(),
            [EOptionsItemType.Dropdown] = dropdown.GetComponent<DropdownOptionsItemBinding>(),
            [EOptionsItemType.InputButtonList] = binding,
        };
    }

    /// <summary>The mode's name and progress line over its screens.</summary>
    static void ModeTitle(GameObject screen)
    {
        Label(Child(screen, "ModeTitle", typeof(GameModeTitleViewModel)), "Subtitle", "GameModeSubtitle");
    }

    /// <summary>A campaign tile of the picker, its kind serialized.</summary>
    static CampaignItemViewModel Campaign(GameObject screen, string name, int kind)
    {
        return Bind<CampaignItemViewModel>(Child(screen, name), "{\"campaign\":" + kind + "}");
    }

    /// <summary>What a race panel with a ghost leaderboard reads: minimap lines, ghost list and its row template, prize bar, keys.</summary>
    static void Ghosts(GameObject screen, Component panel)
    {
        GameObject map = Child(screen, "MiniMap");
        GameObject list = Child(screen, "Ghosts", typeof(ScrollRect));
        GameObject row = Child(Child(list, "Content"), "Ghost");
        var ghost = row.AddComponent<GhostSelectionButton>();
        ghost.Time = Child(row, "Time", typeof(Text)).GetComponent<Text>();
        ghost.Name = Child(row, "Name", typeof(Text)).GetComponent<Text>();
        ghost.Position = Child(row, "Position", typeof(Text)).GetComponent<Text>();
        ghost.PlayerPicture = Child(row, "Picture", typeof(RawImage)).GetComponent<RawImage>();
        ghost.CarPicture = Child(row, "Car", typeof(RawImage)).GetComponent<RawImage>();
        ghost.NamePanel = ghost.Name.GetComponent<RectTransform>();
        ghost.PlayerBg = Child(row, "Bg", typeof(Image)).GetComponent<Image>();
        ghost.TimeComponents = new[] { ghost.Time };
        RaceScene.Set(panel, "MiniMapParent", map.GetComponent<RectTransform>());
        RaceScene.Set(panel, "MiniMap", Line(map, "Line"));
        RaceScene.Set(panel, "MiniMapShadow", Line(map, "Shadow"));
        RaceScene.Set(panel, "GhostRect", list.GetComponent<ScrollRect>());
        RaceScene.Set(panel, "GhostTemplate", ghost);
        RaceScene.Set(panel, "GhostCreatedList", new List<GhostSelectionButton>());
        RaceScene.Set(panel, "Ellipsis", Child(list.transform.GetChild(0).gameObject, "Ellipsis"));
        GameObject bar = Child(screen, "PrizeBar");
        RaceScene.Set(panel, "PrizeFillBar", bar.GetComponent<RectTransform>());
        RaceScene.Set(panel, "PrizeFillBarTop", Child(bar, "Top").GetComponent<RectTransform>());
        // The friends/global keys are those of their legends.
        RaceScene.Set(panel, "ShowFriendsButton", SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData("show_friends").Button);
        RaceScene.Set(panel, "ShowGlobalButton", SingletonResourceScriptableObject<KeyDisplayConfigData>.Instance.GetKeyDisplayData("show_global").Button);
        RaceScene.Set(panel, "ShowFriendsButtonSecondary", new InputButton());
        RaceScene.Set(panel, "ShowGlobalButtonSecondary", new InputButton());
    }

    static LineRenderer Line(GameObject parent, string name)
    {
        var line = Child(parent, name, typeof(LineRenderer)).GetComponent<LineRenderer>();
        line.material = new Material((Shader)null) { name = "minimap_" + name };
        return line;
    }

    /// <summary>The cheat keys by letter: U(p), D(own), L(eft), R(ight).</summary>
    static IEnumerable<KeyCode> Keys(string combo)
    {
        foreach (char key in combo)
            yield return key == 'U' ? KeyCode.UpArrow : key == 'D' ? KeyCode.DownArrow : key == 'L' ? KeyCode.LeftArrow : KeyCode.RightArrow;
    }

}
