// The map, car-selection and ending scenes, and their screens in the UI scene, as the engine would read them from the scene files (the host plays the engine's part): plain objects, blank art.
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.PlanetMap;
using Branevia.UI.Base.Config;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race.ui;
using Minofen.Dithering;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>The World Tour map and its screens, the car-selection scene and screen, the ending scenes.</summary>
public static class MapScenes
{
    public static void Register()
    {
        Scenes.Register(HorizonScene.Map, BuildMap);
        Scenes.Register(HorizonScene.CarSelection, BuildCarSelection);
        Scenes.Register(HorizonScene.CampaignEnding, BuildCampaignEnding);
        Scenes.Register(HorizonScene.TournamentPodium, BuildPodium);
        Scenes.Register(HorizonScene.EndurancePodium, BuildPodium);
    }

    /// <summary>
    /// The World Tour's globe: the menu's camera (its post-processing follows the profile's retro mode), and the planet with its
    /// animator, state, cup and city selectors, the cups in catalogue order (a container named after the cup with the slot its view
    /// is placed in, the stick and pad targets, the arrows), each cup's cities (a slot named after the city with its view placed in it
    /// by CityPlacementManager, under "cities" for the World Tour and "cities_rookie" for the rookie season) and the legends' select
    /// and back on the campaign states of both; the upgrade manager a bonus city's upgrade is chosen from over the globe.
    /// </summary>
    static void BuildMap(UnityEngine.SceneManagement.Scene scene)
    {
        var camera = new GameObject("MainCamera", typeof(Camera));
        var post = camera.AddComponent<CameraPostProcessController>();
        post.RetroModePostProcess = camera.AddComponent<Stylizer>();
        post.UISetNoiseTileBehaviour = camera.AddComponent<UISetNoiseTile>();
        post.RetroModeCamera = new GameObject("RetroModeCamera", typeof(Camera));

        GameObject planet = RaceScene.Node("Planet", typeof(Animator), typeof(GlobeState), typeof(GlobeArrowData), typeof(MeshFilter), typeof(GlobeReference));
        var cups = RaceScene.Child(planet, "CupSelector", typeof(CupSelectorController)).GetComponent<CupSelectorController>();
        var cities = RaceScene.Child(planet, "CitySelector", typeof(CitySelectorController)).GetComponent<CitySelectorController>();
        var globe = planet.GetComponent<GlobeState>();
        globe.CupController = cups;
        globe.CityController = cities;
        globe.WorldAnimator = planet.GetComponent<Animator>();
        cups.CitySelector = cities;
        cups.FreeControl = RaceScene.Child(planet, "FreeControl", typeof(GlobeFreeModeControl)).GetComponent<GlobeFreeModeControl>();
        cups.FreeControl.CupController = cups;
        cups.FreeControl.LookAtTransform = camera.transform;
        cities.CupSelector = cups;
        cities.CityParents = new List<Transform>();
        planet.GetComponent<GlobeArrowData>().Cups = new List<GameObject>();

        var cupPlacement = planet.AddComponent<CupPlacementManager>();
        cupPlacement.CupTemplate = Scenes.BuildAsset(() =>
        {
            GameObject cup = RaceScene.Node("cup_view", typeof(Button), typeof(CupViewModel));
            cup.GetComponent<Button>().navigation = new Navigation(); // the cup selector moves between them, not the menus' arrows
            return cup;
        });
        var cityPlacement = planet.AddComponent<CityPlacementManager>();
        cityPlacement.Template = cityPlacement.TemplateFinal = cityPlacement.TemplateRookie = Scenes.BuildAsset(() =>
        {
            GameObject city = RaceScene.Node("city_view", typeof(Toggle), typeof(CityViewModel));
            city.GetComponent<Toggle>().navigation = new Navigation(); // likewise the city selector
            city.GetComponent<Toggle>().onValueChanged.AddListener(city.GetComponent<CityViewModel>().OnToggle);
            return city;
        });
        // The globe's cups keep the catalogue's order (CupSelectorController picks by index).
        foreach (Cup cup in GameItemContainer.Instance.GetCupsList())
        {
            GameObject container = RaceScene.Child(planet, "cups/" + cup.ItemId, typeof(GlobeCupAngle), typeof(GlobeArrowTargets));
            cupPlacement.CupDataList.Add(new CupPlacementManager.CupData { ItemId = cup.ItemId, Parent = RaceScene.Child(container, "cup").transform });
            cups.CupDataList.Add(new CupSelectorController.CupData { ContainerGameObject = container });
            planet.GetComponent<GlobeArrowData>().Cups.Add(container);
            cityPlacement.CampaignCitiesList.Add(Cities(container, "cities", cup));
            cities.CityParents.Add(container.transform);
        }
        // The rookie season's cities, in the same cups under "cities_rookie".
        foreach (Cup cup in ((RookieExtraCampaignData)ExtraCampaign.RookieModeCampaign.Data).CampaignCups)
            cityPlacement.RookieModeCitiesList.Add(Cities(planet.transform.Find("cups/" + cup.ItemId).gameObject, "cities_rookie", cup));
        // The d-pad moves to the cup before or after (left or up, right or down), in the globe's order.
        for (int i = 0; i < cups.CupDataList.Count; i++)
            Arrows(cups.CupDataList[i].ContainerGameObject.GetComponent<GlobeCupAngle>(), cups.CupDataList, data => data.ContainerGameObject.transform, i);
        // The selectors take input only on their own states (the World Tour's and the rookie season's): the cup selector on the globe,
        // the city selector inside a cup.
        foreach (var selector in new[] { new { State = "CAMPAIGN", Object = cups.gameObject }, new { State = "CAMPAIGN_CUP", Object = cities.gameObject },
            new { State = "ROOKIE_CAMPAIGN", Object = cups.gameObject }, new { State = "ROOKIE_CAMPAIGN_CUP", Object = cities.gameObject } })
        {
            selector.Object.SetActive(false);
            var switcher = planet.AddComponent<CupInteractionSwitcher>();
            switcher.TriggerState = selector.State;
            switcher.TargetObjects.Add(new CupInteractionSwitcher.TargetObjectData { Object = selector.Object });
        }
        var starter = planet.AddComponent<CupSelectorStarter>();
        starter.SelectorController = cups;
        starter.PlacementManager = cupPlacement;
        // Last: its Awake finds the selectors below it.
        planet.AddComponent<WorldAnimationViewModel>();
        // What a bonus city's upgrade, chosen over the globe, is offered from.
        RaceScene.Upgrades();

        GameObject legends = RaceScene.Child(planet, "Legends", typeof(ScreenMappedActionsRoot));
        legends.AddComponent<ViewConfiguration>().ShowOnStateList.AddRange(new[] { "CAMPAIGN", "CAMPAIGN_CUP", "ROOKIE_CAMPAIGN", "ROOKIE_CAMPAIGN_CUP" });
        foreach (string[] command in new[] { new[] { "select", "Select" }, new[] { "back", "Back" } })
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"" + command[1] + "\", \"KeyDisplayCommand\": \"" + command[0] + "\"}",
                RaceScene.Child(legends, command[0]).AddComponent<ScreenMappedAction>());
    }

    /// <summary>A cup's city slots under the named node (each with its d-pad angle to the city before or after), as the placement lists them.</summary>
    static CityPlacementManager.CupCities Cities(GameObject container, string node, Cup cup)
    {
        var cupCities = new CityPlacementManager.CupCities { Name = cup.ItemId };
        foreach (string city in cup.CityIds)
            cupCities.CityList.Add(new CityPlacementManager.CityData { Parent = RaceScene.Child(container, node + "/" + city).transform });
        for (int i = 0; i < cupCities.CityList.Count; i++)
            Arrows(RaceScene.Child(cupCities.CityList[i].Parent.gameObject, "angle", typeof(GlobeCupAngle)).GetComponent<GlobeCupAngle>(), cupCities.CityList, data => data.Parent, i);
        return cupCities;
    }

    /// <summary>The d-pad targets of a cup or city: the one before it (left, up) and the one after it (right, down) in its list.</summary>
    static void Arrows<T>(GlobeCupAngle angle, List<T> list, System.Func<T, Transform> target, int i)
    {
        angle.DPadTargets = new GlobeCupAngle.DPadTarget
        {
            Left = i > 0 ? target(list[i - 1]) : null,
            Up = i > 0 ? target(list[i - 1]) : null,
            Right = i + 1 < list.Count ? target(list[i + 1]) : null,
            Down = i + 1 < list.Count ? target(list[i + 1]) : null,
        };
    }

    /// <summary>The stage the car selection views film the cars on: the environment that shows the picked track's sky behind them.</summary>
    static void BuildCarSelection(UnityEngine.SceneManagement.Scene scene)
    {
        RaceScene.Environment(new GameObject("CarSelectionStage"));
    }

    /// <summary>
    /// The World Tour's ending: the cutscene's manager (its animator, music and source, the podium shadow) and the car on show, a
    /// placeholder model under car_model that the best finisher's car replaces, its wheels turned by AnimateCarWheels.
    /// </summary>
    static void BuildCampaignEnding(UnityEngine.SceneManagement.Scene scene)
    {
        new GameObject("EndingCamera", typeof(Camera));
        GameObject ending = RaceScene.Node("CampaignEnding", typeof(Animator), typeof(AudioSource));
        GameObject car = RaceScene.Child(ending, "car", typeof(AnimateCarWheels));
        car.GetComponent<AnimateCarWheels>().Wheels = new Transform[0];
        Object.Instantiate(CarModelDataList.Instance.GetNamedModel("cruiser").ModelPrefab, RaceScene.Child(car, "car_model").transform);
        var manager = ending.AddComponent<CampaignEndingManager>();
        RaceScene.Set(manager, "_carParent", car);
        RaceScene.Set(manager, "_endingShadow", new Material((Shader)null) { name = "ending_shadow" });
        RaceScene.Set(manager, "_music", Resources.Load<AudioClip>("Audio/ending_campaign"));
        RaceScene.Set(manager, "_musicAudioSource", ending.GetComponent<AudioSource>());
        Animators.CampaignEnding(ending);
    }

    /// <summary>
    /// The tournament's and the endurance's podium: the manager with its animator, three podium slots, the flags, the shadow materials
    /// (the cars' own and the podium's), win and defeat music with their source, and the environment the tournament's cup retints.
    /// </summary>
    static void BuildPodium(UnityEngine.SceneManagement.Scene scene)
    {
        new GameObject("PodiumCamera", typeof(Camera));
        GameObject podium = RaceScene.Node("MultiRaceEnding", typeof(Animator), typeof(AudioSource));
        var manager = podium.AddComponent<MultiRaceEndingManager>();
        manager.car_transforms = new Transform[3];
        manager.material_flags = new MeshRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            manager.car_transforms[i] = RaceScene.Child(podium, "podium_" + (i + 1)).transform;
            manager.material_flags[i] = RaceScene.Child(podium, "flag_" + (i + 1), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            manager.material_flags[i].sharedMaterial = new Material((Shader)null) { name = "flag_" + (i + 1) };
        }
        manager.DefaultShadowMaterial = RaceScene.ShadowMaterial;
        manager.PodiumShadowMaterial = new Material((Shader)null) { name = "podium_shadow" };
        manager.MusicWin = Resources.Load<AudioClip>("Audio/podium_win");
        manager.MusicFailed = Resources.Load<AudioClip>("Audio/podium_failed");
        manager.MusicAudioSource = podium.GetComponent<AudioSource>();
        manager.EnvironmentManager = RaceScene.Environment(podium);
        Animators.MultiRaceEnding(podium);
    }

    /// <summary>The screens of the UI scene that show the map and the cars.</summary>
    public static void BuildScreens(Transform root)
    {
        // The World Tour's and the rookie season's progress: what unlocks after a race plays out on the map.
        RaceScene.Child(root.gameObject, "ProgressControllers", typeof(CampaignProgressController), typeof(RookieProgressController));
        StartScenes.View(root, UILayers.Base, "CAMPAIGN");
        StartScenes.View(root, UILayers.Base, "CAMPAIGN_TRANSITION");
        StartScenes.View(root, UILayers.Base, "CAMPAIGN_CUP");
        TrackSelection(root);
        CarSelection(root);
    }

    /// <summary>
    /// The track selection screen: its manager on the canvas (the fading group, the city's name; beside the screens the backdrop
    /// environment the picked track's sky is shown on), the normal and the bonus card templates, the icons, trophies and render
    /// textures the cards take, and each race's UI data (named by the race's RaceUIDataPath: its backdrop textures and environment
    /// clip, and the locked track's tutorial_ui); the legends' back and ghost commands (select submits the selected card).
    /// </summary>
    static void TrackSelection(Transform root)
    {
        GameObject screen = StartScenes.View(root, UILayers.Base, "TRACK_SELECTION");
        screen.AddComponent<Canvas>();
        screen.AddComponent<CanvasGroup>();
        var manager = screen.AddComponent<TrackSelectionManager>();
        manager.CityName = RaceScene.Child(screen, "CityName", typeof(Text)).GetComponent<Text>();
        RaceScene.Environment(RaceScene.Child(root.gameObject, "TrackSelectionBackdrop")); // beside the screens: the manager finds it at its preload
        manager.NormalTemplate = TrackCard(screen, "NormalTemplate");
        manager.BonusTemplate = TrackCard(screen, "BonusTemplate");
        manager.UiData = GameItemContainer.Instance.GetRacesList().Select(race => race.RaceUIDataPath).Append("tutorial_ui").Select(name =>
        {
            var data = ScriptableObject.CreateInstance<RaceUIData>();
            data.name = name;
            data.DayTexture = Resources.Load<Texture2D>("Environments/" + name + "_day");
            data.NightTexture = Resources.Load<Texture2D>("Environments/" + name + "_night");
            data.AlphaTexture = Resources.Load<Texture2D>("Environments/" + name + "_alpha");
            data.EnvironmentAnimation = Resources.Load<AnimationClip>("Animations/" + name);
            return data;
        }).ToList();
        manager.EnvData = RaceConditionsMapping.Instance.Conditions.Select(condition => Resources.Load<AnimationClip>("Animations/" + condition.Environment)).ToList();
        manager.SnowySprite = Resources.Load<Sprite>("UI/snowy");
        manager.RainSprite = Resources.Load<Sprite>("UI/rain");
        manager.CloudySprite = Resources.Load<Sprite>("UI/cloudy");
        manager.DaySprite = Resources.Load<Sprite>("UI/day");
        manager.NightSprite = Resources.Load<Sprite>("UI/night");
        manager.SunsetSprite = Resources.Load<Sprite>("UI/sunset");
        for (int i = 0; i < 4; i++)
        {
            manager.RenderTextureList.Add(new RenderTexture(512, 256, 16) { name = "track_" + i });
            manager.TrophySpriteList.Add(Resources.Load<Sprite>("UI/trophy_" + i));
            manager.TrophyColorList.Add(Color.white);
        }
        GameObject legends = RaceScene.Child(screen, "Legends", typeof(ScreenMappedActionsRoot));
        foreach (string[] command in new[] { new[] { "back", "BackToMap" }, new[] { "enable_ghost", "EnableGhost" }, new[] { "disable_ghost", "DisableGhost" },
            new[] { "show_friends", "ShowFriends" }, new[] { "show_global", "ShowGlobal" } })
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"" + command[1] + "\", \"KeyDisplayCommand\": \"" + command[0] + "\"}",
                RaceScene.Child(legends, command[0]).AddComponent<ScreenMappedAction>());
    }

    /// <summary>
    /// A track card: the button whose select, submit and deselect the card handles, its minimap (camera and render target, the line
    /// and its shadow), the ghost list with its button template (time, name, position, pictures, name panel, background) and the
    /// bonus cars' holder.
    /// </summary>
    static TrackSelectionViewModel TrackCard(GameObject screen, string name)
    {
        GameObject card = RaceScene.Child(screen, "Cards/" + name, typeof(RectTransform), typeof(Animator), typeof(Button), typeof(TrackSelectionButton));
        var view = card.AddComponent<TrackSelectionViewModel>();
        card.GetComponent<RectTransform>().sizeDelta = new Vector2(864f, 600f);
        var button = card.GetComponent<TrackSelectionButton>();
        button.Select.AddListener(view.HandleSelect);
        button.Submit.AddListener(view.HandlePressed);
        button.Deselect.AddListener(view.HandleDeselect);
        view.Binding = new TrackSelectionModelBinding();
        view.MiniMapCamera = RaceScene.Child(card, "MiniMapCamera", typeof(Camera)).GetComponent<Camera>();
        view.RenderTarget = RaceScene.Child(card, "RenderTarget", typeof(RawImage)).GetComponent<RawImage>();
        view.MiniMapParent = RaceScene.Child(card, "MiniMap", typeof(RectTransform)).GetComponent<RectTransform>();
        view.MiniMap = RaceScene.Child(card, "MiniMap/Line", typeof(LineRenderer)).GetComponent<LineRenderer>();
        view.MiniMapShadow = RaceScene.Child(card, "MiniMap/Shadow", typeof(LineRenderer)).GetComponent<LineRenderer>();
        foreach (LineRenderer line in new[] { view.MiniMap, view.MiniMapShadow })
            line.sharedMaterial = new Material((Shader)null) { name = "minimap" };
        view.GhostRect = RaceScene.Child(card, "Ghosts", typeof(ScrollRect)).GetComponent<ScrollRect>();
        view.GhostContainer = RaceScene.Child(card, "Ghosts/Content").transform;
        GameObject ghost = RaceScene.Child(card, "Ghosts/Content/Ghost", typeof(Button));
        ghost.SetActive(false); // its Awake reads its picture
        var entry = ghost.AddComponent<GhostSelectionButton>();
        entry.Time = RaceScene.Child(ghost, "Time", typeof(Text)).GetComponent<Text>();
        entry.Name = RaceScene.Child(ghost, "Name", typeof(Text)).GetComponent<Text>();
        entry.Position = RaceScene.Child(ghost, "Position", typeof(Text)).GetComponent<Text>();
        entry.PlayerPicture = RaceScene.Child(ghost, "PlayerPicture", typeof(RawImage)).GetComponent<RawImage>();
        entry.CarPicture = RaceScene.Child(ghost, "CarPicture", typeof(RawImage)).GetComponent<RawImage>();
        entry.NamePanel = RaceScene.Child(ghost, "NamePanel", typeof(RectTransform)).GetComponent<RectTransform>();
        entry.PlayerBg = RaceScene.Child(ghost, "PlayerBg", typeof(Image)).GetComponent<Image>();
        // Return on a ghost's row starts the race with it, as on the card.
        RaceScene.Set(ghost.AddComponent<Branevia.UI.MVVM.Bindings.Button.SubmitBinding>(), "_methodName", "HandlePressed");
        ghost.SetActive(true);
        view.GhostTemplate = ghost.GetComponent<Button>();
        view.GhostCreatedList = new List<Button>();
        view.CarsParent = RaceScene.Child(card, "Cars").transform;
        view.BonusCars = new List<GameObject>();
        return view;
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
            // The "select" and "back" legends' commands: the view's submit and cancel.
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"HandleSubmit\", \"KeyDisplayCommand\": \"select\"}",
                RaceScene.Child(screen, "Select").AddComponent<ScreenMappedAction>());
            JsonUtility.FromJsonOverwrite("{\"_methodName\": \"HandleCancel\", \"KeyDisplayCommand\": \"back\"}", RaceScene.Child(screen, "Back").AddComponent<ScreenMappedAction>());
            return view;
        });
    }
}
