using System.Linq;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// Options, music per UI state, credits, cheats.
public class OptionsTests : System.IDisposable
{
    static readonly KeyCode[] Arrows = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D };

    /// <summary>Screens and keys are engine-wide: a new process starts with no screen shown and no key held.</summary>
    public void Dispose()
    {
        for (int layer = 0; layer < Branevia.UI.Base.UIManager.LayerCount; layer++) Branevia.UI.Base.UIManager.Instance.DisableLayer(layer);
        foreach (var key in Arrows) UnityEngine.StandIn.Keys.Release(key);
    }

    /// <summary>The AudioManager as the UI scene holds it: two music sources, a mixer, linear volume curves, a UI state's own music.</summary>
    static AudioManager Audio(string state, string music)
    {
        var holder = new GameObject("AudioManager");
        holder.SetActive(false);
        var audio = holder.AddComponent<AudioManager>();
        audio.SourceA = holder.AddComponent<AudioSource>();
        audio.SourceB = holder.AddComponent<AudioSource>();
        audio.ExtraSource = holder.AddComponent<AudioSource>();
        audio.Honks = new AudioSource[0];
        audio.Mixer = new AudioMixer();
        audio.MusicVolume = audio.SFXVolume = AnimationCurve.Linear(0, 0, 1, 1);
        foreach (var field in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioMixerSnapshot)))
            field.SetValue(audio, new AudioMixerSnapshot());
        JsonUtility.FromJsonOverwrite($"{{\"m_forcedMusic\": [{{\"UiStateName\": \"{state}\", \"Music\": \"{music}\"}}]}}", audio);
        holder.SetActive(true);
        return audio;
    }

    /// <summary>A profile loaded and the host's menu screens in the UI scene, with an AudioManager that gives credits their music.</summary>
    static AudioManager OptionsUi()
    {
        Play.Launch();
        AudioManager audio = null;
        Play.Ui(root =>
        {
            audio = Audio("CREDITS_MENU", "Music/credits_theme");
            MenuScreens.Build(root);
        });
        return audio;
    }

    [Fact]
    public void SoundAndGraphicsChangesApplyAtOnceAndAreKeptInTheProfile()
    {
        var audio = OptionsUi();
        QualitySettings.vSyncCount = 1;
        // The profile was loaded before the manager came up: its saved music volume is on the mixer all the same.
        Play.Frames(2);
        Assert.True(audio.Mixer.GetFloat("MasterMusicVolume", out float saved));
        Assert.Equal(Mathf.Lerp(-80, 0, UserProfilePersistence.Instance.UserProfile.MusicVolume), saved, 3);

        UIStateManager.ChangeState("OPTIONS_SOUND");
        Object.FindObjectOfType<SoundOptionsViewModel>().Items.Value[0].IncrementValue(-0.5f); // music 0.9 -> 0.4
        Assert.True(audio.Mixer.GetFloat("MasterMusicVolume", out float decibels));
        Assert.Equal(Mathf.Lerp(-80, 0, 0.4f), decibels, 3);

        UIStateManager.ChangeState("OPTIONS_GRAPHICS");
        Object.FindObjectOfType<GraphicsOptionsViewModel>().Items.Value[2].SelectNext(); // vsync on -> off
        Assert.Equal(0, QualitySettings.vSyncCount);

        // Closing the menu saves (at the end of the frame).
        OptionsMenuViewModel.Instance.Hide();
        Assert.False(UIStateManager.IsStateActive("OPTIONS_GRAPHICS"));
        Play.Frames(1);

        QualitySettings.vSyncCount = 2; // a new session on a machine set otherwise
        LocalWeb.SetStatic(typeof(UserProfilePersistence), "m_instance", null);
        UserProfilePersistence.Instance.Load();
        Assert.Equal(0.4f, UserProfilePersistence.Instance.UserProfile.MusicVolume, 3);
        Assert.Equal(0, UserProfilePersistence.Instance.UserProfile.VSync);
    }

    [Fact]
    public void CreditsFromOptionsPlayTheirMusicAndGoBackToOptions()
    {
        var audio = OptionsUi();
        UIStateManager.ShowOptions();

        OptionsMenuViewModel.Instance.ShowCredits();
        Assert.True(UIStateManager.IsStateActive("CREDITS_MENU"));
        Play.Frames(30);
        var playing = audio.SourceA.isPlaying ? audio.SourceA : audio.SourceB;
        Assert.True(playing.isPlaying);
        Assert.Equal("credits_theme", playing.clip.name);
        Assert.Equal(1f, playing.volume);

        Object.FindObjectOfType<CreditsViewModel>().Back();
        Assert.True(UIStateManager.IsStateActive("OPTIONS_GENERAL"));
    }

    [Fact]
    public void ACheatSequenceOnTheModeMenuUnlocksAllCarsOnlyWhenTypedCleanly()
    {
        using var logged = new Logged();
        Dispose();
        MenuTests.ToModeMenu();
        var cars = CarModelDataList.Instance.CarModelsExceptIgnoredAndDLC().ConvertAll(c => c.ItemId);
        bool AllCars() => cars.TrueForAll(UserProfilePersistence.Instance.UserProfile.UnlockedCarModels.Contains);
        void Type(params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                UnityEngine.StandIn.Keys.Press(key);
                Play.Frames(1);
                UnityEngine.StandIn.Keys.Release(key);
                Play.Frames(1);
            }
        }
        Assert.False(AllCars());

        // A stray press stays in the buffer, so the sequence after it doesn't count...
        Type(KeyCode.A, KeyCode.W, KeyCode.W, KeyCode.S, KeyCode.S);
        Assert.False(AllCars());
        // ...until the screen changes state and the buffer starts again (back to the player count and on again).
        MenuTests.Walk(KeyCode.Escape, "PLAYERCOUNT_SELECTION", KeyCode.Return, "MODE_SELECTION");
        Type(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Assert.True(AllCars());
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "sfx_ui_cheatcodes_2_allcars");
        // The cars the garage lists keep the DLC cars that the cheat leaves out.
        Assert.Contains(CarModelDataList.Instance.CarModelsExceptIgnored, c => c.ItemId == "summer");
        logged.AssertNoException();
    }

    internal static GameObject Focus => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

    /// <summary>The focused control of each row of a shown list, in order.</summary>
    internal static GameObject[] Rows(string list) => GameObject.Find(list).GetComponentsInChildren<UnityEngine.UI.Selectable>().Where(s => s.navigation.mode != UnityEngine.UI.Navigation.Mode.None).Select(s => s.gameObject).ToArray();

    /// <summary>From the mode menu: down to its Options button, Return.</summary>
    internal static void OpenOptions()
    {
        while (Focus.name != "Options") MenuTests.Tap(KeyCode.DownArrow);
        MenuTests.Tap(KeyCode.Return);
        Chain.Frames(30);
        Assert.Equal("OPTIONS_GENERAL", Play.TopState);
    }

    [Fact]
    public void OptionsOpenOnTheTabs_DownWalksEachTabsRows_TheHiddenExtrasAreSkipped_AndTheResolutionPopupTakesReturn()
    {
        using var logged = new Logged();
        MenuTests.ToModeMenu();
        logged.Clear();
        OpenOptions();
        var tabs = GameObject.Find("OPTIONS/Tabs");
        Assert.Same(tabs, Focus);

        foreach (string tab in new[] { "GENERAL", "GRAPHICS", "SOUND" })
        {
            if (tab != "GENERAL")
                MenuTests.Tap(KeyCode.PageDown);
            if (tab == "GRAPHICS")
                MenuTests.Tap(KeyCode.PageDown); // past the controls
            Chain.Frames(5);
            Assert.Equal("OPTIONS_" + tab, Play.TopState);
            var rows = Rows("OPTIONS_" + tab + "/Items");
            Assert.True(rows.Length > 1);
            foreach (var row in rows)
            {
                MenuTests.Tap(KeyCode.DownArrow);
                Assert.Same(row, Focus);
            }
            foreach (var row in rows)
                MenuTests.Tap(KeyCode.UpArrow);
            Assert.Same(tabs, Focus);
        }
        // No extras seen yet: the next tab after sound is the first again.
        MenuTests.Tap(KeyCode.PageDown);
        Chain.Frames(5);
        Assert.Equal("OPTIONS_GENERAL", Play.TopState);

        // A resolution picked from the graphics tab's list asks to be kept: Return on its popup keeps it and opens no list again.
        MenuTests.Tap(KeyCode.PageDown);
        MenuTests.Tap(KeyCode.PageDown);
        MenuTests.Tap(KeyCode.DownArrow);
        var resolution = Focus;
        int width = Screen.width;
        MenuTests.Tap(KeyCode.Return);
        MenuTests.Tap(KeyCode.UpArrow);
        MenuTests.Tap(KeyCode.Return);
        Chain.Frames(30);
        Assert.Equal("POPUP_GENERIC", Play.TopState);
        Assert.NotEqual(width, Screen.width);
        MenuTests.Tap(KeyCode.Return);
        Chain.Frames(30);
        Assert.Equal("OPTIONS_GRAPHICS", Play.TopState);
        Assert.Equal(0, resolution.transform.childCount);
        Assert.NotEqual(width, Screen.width);
        Assert.Same(resolution, Focus);
        logged.AssertNoException();
    }

    [Fact]
    public void LeftAndRightStepARowsChooserAndSlider_TheFocusStaysOnTheRow()
    {
        using var logged = new Logged();
        MenuTests.ToModeMenu();
        logged.Clear();
        OpenOptions();
        // General: down to the language list, whose Left and Right keep the focus; down to the units chooser, each Left or Right flips it.
        var units = Object.FindObjectOfType<GeneralOptionsViewModel>().Items.Value[1];
        MenuTests.Tap(KeyCode.DownArrow);
        var dropdown = Focus;
        Assert.Equal("Dropdown", dropdown.name);
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.RightArrow })
        {
            MenuTests.Tap(key);
            Assert.Same(dropdown, Focus);
        }
        MenuTests.Tap(KeyCode.DownArrow);
        var chooser = Focus;
        Assert.Equal("LeftRight", chooser.name);
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow })
        {
            int before = units.SelectedOptionIndex;
            MenuTests.Tap(key);
            Assert.Equal(1 - before, units.SelectedOptionIndex);
            Assert.Same(chooser, Focus);
        }
        // Sound: each Left on the music slider lowers the music a step, Right raises it.
        MenuTests.Tap(KeyCode.UpArrow);
        MenuTests.Tap(KeyCode.UpArrow);
        foreach (var key in new[] { KeyCode.PageDown, KeyCode.PageDown, KeyCode.PageDown, KeyCode.DownArrow })
            MenuTests.Tap(key);
        var music = Object.FindObjectOfType<SoundOptionsViewModel>().Items.Value[0];
        var slider = Focus;
        Assert.Equal("Slider", slider.name);
        foreach (var (key, value) in new[] { (KeyCode.LeftArrow, 0.8f), (KeyCode.LeftArrow, 0.7f), (KeyCode.RightArrow, 0.8f) })
        {
            MenuTests.Tap(key);
            Assert.Equal(value, music.CurrentValue, 3);
            Assert.Same(slider, Focus);
        }
        logged.AssertNoException();
    }

    [Fact]
    public void TheControlsShowAPlayersRowsOnlyWhileOneIsChosen_AndNoKeyOnThemThrows()
    {
        using var logged = new Logged();
        int missing = 0;
        Application.LogCallback onLog = (message, stack, type) => missing += message.Contains("Could not find a method") ? 1 : 0;
        Application.logMessageReceived += onLog;
        MenuTests.ToModeMenu();
        logged.Clear();
        OpenOptions();
        MenuTests.Tap(KeyCode.PageDown);
        Assert.Equal("OPTIONS_CONTROLS", Play.TopState);
        Assert.Null(GameObject.Find("OPTIONS_CONTROLS/Player"));

        // Down to the player, Return: its rows show; right and down to its first binding, Escape leaves the player.
        MenuTests.Tap(KeyCode.DownArrow);
        var entry = Focus;
        MenuTests.Tap(KeyCode.Return);
        var rows = GameObject.Find("OPTIONS_CONTROLS/Player");
        MenuTests.Tap(KeyCode.RightArrow);
        while (!Focus.transform.IsChildOf(GameObject.Find("OPTIONS_CONTROLS/Player/InputBindings").transform))
            MenuTests.Tap(KeyCode.DownArrow);
        MenuTests.Tap(KeyCode.Escape);
        Assert.False(rows.activeInHierarchy);
        Assert.True(Chain.Run(() => Focus == entry, 10)); // the focus goes back to the entry
        // Return and a key land on the player's entry, which shows its rows again.
        MenuTests.Walk(KeyCode.Return, KeyCode.K);
        Assert.True(rows.activeInHierarchy);
        Assert.False(InputHandler.IsInputBlocked);
        Application.logMessageReceived -= onLog;
        Assert.Equal(0, missing);
        logged.AssertNoException();
    }

    [Fact]
    public void ALanguageListLeftOpenByTheTabKeys_IsGoneBackOnItsTab_TheFocusOnTheTabs_AndEscapeOnItFocusesTheMenusOptions()
    {
        using var logged = new Logged();
        MenuTests.ToModeMenu();
        logged.Clear();
        OpenOptions();
        // Down to the language row, Return opens its list; the page keys go to the next tab and back.
        MenuTests.Tap(KeyCode.DownArrow);
        var dropdown = Focus;
        MenuTests.Tap(KeyCode.Return);
        Assert.True(Focus.transform.IsChildOf(dropdown.transform));
        MenuTests.Tap(KeyCode.PageDown);
        MenuTests.Tap(KeyCode.PageUp);
        Chain.Frames(5);
        Assert.Equal("OPTIONS_GENERAL", Play.TopState);
        // The tabs take the focus, as after any tab change; down and Return open the list again.
        Assert.Same(GameObject.Find("OPTIONS/Tabs"), Focus);
        MenuTests.Tap(KeyCode.DownArrow);
        MenuTests.Tap(KeyCode.Return);
        Assert.True(Focus.transform.IsChildOf(dropdown.transform));
        // Escape on the open list closes it, and Options with it (the game's back key): the menu's Options button has the focus.
        MenuTests.Tap(KeyCode.Escape);
        Assert.True(Chain.Run(() => Play.TopState == "MODE_SELECTION" && Focus?.name == "Options", 30));
        logged.AssertNoException();
    }
}
