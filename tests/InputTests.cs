using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase;
using Branevia.UI.Base;
using Branevia.UI.Base.Config;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

// Issues 6 and 14, J3, J17: keys and pads reach the players through InControl, PlayerCarInputActions, PlayerInputHandler,
// InputHandler and the PC platform (profiles in <steamId>/0000_savedusers.sav), with the UI screens the platform opens.
public class InputTests : System.IDisposable
{
    // A platform stays subscribed to InControl's device events for the whole process (the game makes one), so a test's
    // players are logged out before the next test attaches or detaches pads.
    public void Dispose()
    {
        (InputHandler.Instance?.Platform as PcInputPlatform)?.LogoutAllUsers();
    }

    /// <summary>Starts the UI preloader (which creates InputHandler and its PC platform) under the screens the input code opens.</summary>
    static PcInputPlatform StartGame(bool restart = false)
    {
        if (restart) PlayerLoop.Reset(); else Fresh.Start();
        foreach (var device in InputManager.Devices.ToArray()) InputManager.DetachDevice(device);
        for (int layer = 0; layer < UIManager.LayerCount; layer++) UIManager.Instance.DisableLayer(layer);
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly);
        PlayerLoop.RunInitializers(typeof(InputHandler).Assembly, RuntimeInitializeLoadType.AfterSceneLoad); // as after the first scene
        var root = new GameObject("UIRoot").transform;
        root.gameObject.AddComponent<UIPreLoader>().Root = root;
        root.gameObject.AddComponent<DisableInputStateBased>();
        new GameObject("EventSystem", typeof(EventSystem)).AddComponent<HorizonInputModule>();
        var legends = new GameObject("Legends");
        legends.SetActive(false); // its PreLoad turns it on
        legends.transform.SetParent(root, false);
        legends.AddComponent<ScreenMappedActionsManager>().KeyDisplayForStates = new List<ScreenMappedActionsManager.StateKeyDisplayMapItem>();
        View(root, UILayers.UserLogin, "USER_LOGIN").AddComponent<UserLoginViewModel>();
        View(root, UILayers.OptionsUnlocksDefeat, "OPTIONS_CONTROLS").AddComponent<ControlsOptionsViewModel>();
        View(root, UILayers.Base, "CAR_SELECTION");
        View(root, UILayers.Popup, "POPUP_GENERIC").AddComponent<PopupGenericViewModel>().PopupData.Add(new PopupBaseViewModel.PopupGenericDataEntry
            { Type = EPopupType.ReconfigurePlayers, TitleLocalizationKey = "reconfigure_players_title", TextLocalizationKey = "reconfigure_players_text", Commands = EPopupCommands.Confirm });
        Frames(4);
        StaticData.HasLoadedMainScenes = true;
        Frames(1); // the platform logs in the default profile
        return (PcInputPlatform)InputHandler.Instance.Platform;
    }

    static GameObject View(Transform parent, int layer, string state)
    {
        var go = new GameObject(state);
        go.transform.SetParent(parent, false);
        var configuration = go.AddComponent<ViewConfiguration>();
        configuration.Layer = layer;
        configuration.ShowOnStateList.Add(state);
        go.AddComponent<HorizonChaseView>();
        return go;
    }

    // The licence check has asked to quit (it stays in force), so frames are run one by one.
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame();
    }

    static void Tap(params KeyCode[] keys)
    {
        foreach (var key in keys) Keys.Press(key);
        Frames(2);
        foreach (var key in keys) Keys.Release(key);
        Frames(2);
    }

    static float WhileHeld(System.Func<float> read, params KeyCode[] keys)
    {
        foreach (var key in keys) Keys.Press(key);
        Frames(2);
        float value = read();
        foreach (var key in keys) Keys.Release(key);
        Frames(2);
        return value;
    }

    static float SteeringWhileHeld(int playerId, params KeyCode[] keys) => WhileHeld(() => InputHandler.Instance.GetSteeringAxis(playerId), keys);

    [Fact]
    public void AKeyPressSteersThePlayerThroughInputHandler()
    {
        var platform = StartGame();
        var player = Assert.Single(InputHandler.Instance.Players);
        Assert.Same(platform.DefaultUser, player.User);

        // The first key press binds its keyboard half to the default profile; a single player steers with both halves.
        Assert.Equal(1f, SteeringWhileHeld(0, KeyCode.D));
        Assert.Same(KeyboardDevice.LeftSide, player.CurrentDevice);
        Assert.Equal(-1f, SteeringWhileHeld(0, KeyCode.LeftArrow));
        Assert.Equal(0f, SteeringWhileHeld(0, KeyCode.A, KeyCode.D));
        Assert.Equal(1f, WhileHeld(() => InputHandler.Instance.GetAcceleration(0), KeyCode.W));
        Assert.Equal(0f, InputHandler.Instance.GetAcceleration(0));
        Assert.Equal(0f, InputHandler.Instance.GetSteeringAxis(1));
    }

    [Fact]
    public void TwoDevicesBecomeTwoPlayersAndADetachedPadReopensLogin()
    {
        var platform = StartGame();
        Tap(KeyCode.D);
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        pad.SetControl(InputControlType.Action1, 1f);
        Frames(2);
        pad.SetControl(InputControlType.Action1, 0f);
        // With one player any device drives: unplugging a pad reopens nothing.
        InputManager.DetachDevice(pad);
        Frames(1);
        Assert.False(UIStateManager.IsStateActive("USER_LOGIN"));
        InputManager.AttachDevice(pad);

        // The login screen's part: a new profile joins on the pad.
        var second = platform.CreateNewUser();
        platform.LogInUser(second, pad);
        Frames(2);
        Assert.Equal(new[] { platform.DefaultUser, second }, InputHandler.Instance.Players.Select(p => p.User));
        Assert.Equal(2, StaticData.NumPlayers);
        Assert.Equal("PLAYER 2", second.Name);
        Assert.Equal(2, PcUserCollection.Load().Users.Count);

        // Each player's actions read their own device: the pad steers the second player only.
        pad.SetControl(InputControlType.DPadRight, 1f);
        Frames(2);
        Assert.Equal(0f, InputHandler.Instance.GetSteeringAxis(0));
        Assert.Equal(1f, InputHandler.Instance.GetSteeringAxis(1));
        pad.SetControl(InputControlType.DPadRight, 0f);

        // Unplugging a logged-in player's pad in multiplayer reopens login to reconfigure, with its popup.
        InputManager.DetachDevice(pad);
        Frames(1);
        Assert.True(UIStateManager.IsStateActive("USER_LOGIN"));
        Assert.True(UserLoginViewModel.Instance.IsReconfiguration);
        Assert.True(UIStateManager.IsStateActive("POPUP_GENERIC"));
        Assert.Same(second, InputHandler.Instance.WaitingForReconnectionUser);
    }

    [Fact]
    public void ARebindingInTheControlsScreenIsSavedWithTheProfileAndLoadedBack()
    {
        StartGame();
        Tap(KeyCode.D);
        UIStateManager.ChangeState("OPTIONS_CONTROLS");
        Frames(2);
        var controls = ControlsOptionsViewModel.Instance;
        Assert.Single(controls.Players.Value).SelectPlayer();
        Frames(2);

        // Submitting the "left" row listens for the next key: J replaces the first key binding (A).
        var row = new GameObject("row").AddComponent<InputBindingOptionsItemBinding>();
        row.SetValue(controls.InputBindings.Value.Single(item => item.MappedAction == EInputAction.Left));
        row.OnSubmit(null);
        Frames(2);
        Tap(KeyCode.J);
        Assert.Equal(-1f, SteeringWhileHeld(0, KeyCode.J));
        Assert.Equal(0f, SteeringWhileHeld(0, KeyCode.A));
        // Leaving the screen saves the bindings in the profile file.
        UIManager.Instance.DisableLayer(UILayers.OptionsUnlocksDefeat);

        // After a restart the profile's bindings come back: J steers left, A no longer does.
        StartGame(restart: true);
        Tap(KeyCode.D);
        Assert.Equal(-1f, SteeringWhileHeld(0, KeyCode.J));
        Assert.Equal(0f, SteeringWhileHeld(0, KeyCode.A));
        Assert.Equal(-1f, SteeringWhileHeld(0, KeyCode.LeftArrow));
    }

    [Fact]
    public void APadPlayersRumbleChoiceIsKeptInTheirProfile()
    {
        var platform = StartGame();
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        platform.LogInUser(platform.CreateNewUser(), pad);
        UIStateManager.ChangeState("OPTIONS_CONTROLS");
        Frames(2);
        var controls = ControlsOptionsViewModel.Instance;
        var padPlayer = controls.Players.Value[1];
        padPlayer.SelectPlayer();
        Frames(2);
        // On PC the one per-player option is vibration (no steering wheel, so no sensitivity slider); it starts off.
        var rumble = Assert.Single(controls.Items.Value);
        Assert.Equal(new[] { "On", "Off" }, rumble.Options);
        Assert.Equal(1, rumble.SelectedOptionIndex);
        rumble.SetSelectedIndex(0);
        Assert.True(UserProfilePersistence.Instance.GetRumble(padPlayer.User));
        UIManager.Instance.DisableLayer(UILayers.OptionsUnlocksDefeat);
        Assert.True(PcUserCollection.Load().Users[1].IsRumbleEnabled());
    }

    [Fact]
    public void TheKeyboardHalvesAreTwoPlayersThatEachSteerWithTheirOwnHalf()
    {
        var platform = StartGame();
        Tap(KeyCode.D);
        platform.LogInUser(platform.CreateNewUser(), KeyboardDevice.RightSide);
        Assert.Equal(2, StaticData.NumPlayers);
        // In car selection (as in a race) each player's keys are their own half of the keyboard.
        UIStateManager.ChangeState("CAR_SELECTION");
        Frames(1);
        Assert.Equal(1f, SteeringWhileHeld(0, KeyCode.D));
        Assert.Equal(0f, SteeringWhileHeld(1, KeyCode.D));
        Assert.Equal(1f, SteeringWhileHeld(1, KeyCode.RightArrow));
        Assert.Equal(0f, SteeringWhileHeld(0, KeyCode.RightArrow));
    }
}
