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
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

// Keys and pads reach the players through InControl, PlayerCarInputActions, PlayerInputHandler,
// InputHandler and the PC platform (profiles in <steamId>/0000_savedusers.sav), with the UI screens the platform opens.
public class InputTests : System.IDisposable
{
    // A platform stays subscribed to InControl's device events for the whole process (the game makes one), so a test's
    // players are logged out before the next test attaches or detaches pads.
    public void Dispose()
    {
        (InputHandler.Instance?.Platform as PcInputPlatform)?.LogoutAllUsers();
    }

    /// <summary>
    /// The host's start, behind the launch check, up to the title (the UI scene's input module, legends and popups, the input hub and
    /// its PC platform with the default profile logged in); a restart keeps the saves. The screens the input code opens that the
    /// host's UI scene doesn't hold yet go under a root of their own, preloaded as the UI root's are.
    /// </summary>
    static PcInputPlatform StartGame(bool restart = false)
    {
        Chain.ToTitle(restart);
        var root = new GameObject("InputScreens").transform;
        root.gameObject.AddComponent<UIPreLoader>().Root = root;
        Chain.Screen(root, UILayers.UserLogin, "USER_LOGIN")?.AddComponent<UserLoginViewModel>();
        Chain.Screen(root, UILayers.OptionsUnlocksDefeat, "OPTIONS_CONTROLS")?.AddComponent<ControlsOptionsViewModel>();
        Chain.Screen(root, UILayers.Base, "CAR_SELECTION");
        UIPreLoader.IsDone = false;
        Assert.True(Chain.Run(() => UIPreLoader.IsDone, 10));
        return (PcInputPlatform)InputHandler.Instance.Platform;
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
    public void ArrowsAndReturnDriveAMenuThroughTheFocusedMenuActions()
    {
        StartGame();
        Tap(KeyCode.Return); // the title takes the key: on to the player count
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION" && !InputHandler.IsInputBlocked, 60));
        // The player count menu: Single is selected, Multi below it.
        var menu = PlayerSelectionViewModel.Instance;
        Assert.True(Chain.Run(() => EventSystem.current.currentSelectedGameObject == menu.Single, 10));

        Tap(KeyCode.DownArrow);
        Assert.Same(menu.Multi, EventSystem.current.currentSelectedGameObject);
        Tap(KeyCode.Return);
        Assert.True(Chain.Run(() => UIStateManager.IsStateActive("USER_LOGIN"), 10));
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
        UIStateManager.ShowOptions();
        Frames(2);
        Tap(KeyCode.PageDown); // the controls tab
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
        Tap(KeyCode.D);
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        platform.LogInUser(platform.CreateNewUser(), pad);
        UIStateManager.ShowOptions();
        Frames(2);
        Tap(KeyCode.PageDown); // the first player's key: the controls tab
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
        using var logged = new Logged();
        StartGame();
        Tap(KeyCode.D);
        // Multi on the player count screen; on the login screen D and Space log the left half in on the first profile, Right and
        // Return the right half on a new one.
        MenuTests.Walk(KeyCode.DownArrow, KeyCode.Return, KeyCode.D, KeyCode.Space, KeyCode.RightArrow, KeyCode.Return);
        Assert.Equal(2, StaticData.NumPlayers);
        // In car selection (as in a race), reached through a tournament, each player's keys are their own half of the keyboard.
        MenuTests.Walk(KeyCode.Return, "MODE_SELECTION", KeyCode.DownArrow, KeyCode.Return, "TOURNAMENT_SELECTION", KeyCode.Return, "TOURNAMENT", KeyCode.Return, "CAR_SELECTION");
        Assert.Same(KeyboardDevice.RightSide, InputHandler.Instance.Players[1].CurrentDevice);
        Assert.Equal(1f, SteeringWhileHeld(0, KeyCode.D));
        Assert.Equal(0f, SteeringWhileHeld(1, KeyCode.D));
        Assert.Equal(1f, SteeringWhileHeld(1, KeyCode.RightArrow));
        Assert.Equal(0f, SteeringWhileHeld(0, KeyCode.RightArrow));
        logged.AssertNoException();
    }

    [Fact]
    public void TheControlsTabWalksItsPlayersAndRows_TheSecondPlayersControlsShow_AndTheirDeviceIsReassigned()
    {
        using var logged = new Logged();
        MenuTests.ToModeMenu();
        var platform = (PcInputPlatform)InputHandler.Instance.Platform;
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        var other = new InputDevice("Other pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        InputManager.AttachDevice(other);
        var second = platform.CreateNewUser();
        platform.LogInUser(second, pad);
        logged.Clear();
        OptionsTests.OpenOptions();
        MenuTests.Tap(KeyCode.PageDown);
        Assert.Equal("OPTIONS_CONTROLS", Play.TopState);

        // Down walks the players; Return on each shows theirs.
        var entries = OptionsTests.Rows("OPTIONS_CONTROLS/Players");
        Assert.Equal(2, entries.Length);
        MenuTests.Tap(KeyCode.DownArrow);
        Assert.Same(entries[0], OptionsTests.Focus);
        MenuTests.Tap(KeyCode.Return);
        Assert.Same(platform.DefaultUser, ControlsOptionsViewModel.Instance.CurrentPlayer.Value.User);
        MenuTests.Tap(KeyCode.DownArrow);
        Assert.Same(entries[1], OptionsTests.Focus);
        MenuTests.Tap(KeyCode.Return);
        Assert.Same(second, ControlsOptionsViewModel.Instance.CurrentPlayer.Value.User);

        // Beside them the device row, then down through the player's options and bindings.
        MenuTests.Tap(KeyCode.RightArrow);
        MenuTests.Tap(KeyCode.UpArrow);
        var device = GameObject.Find("OPTIONS_CONTROLS/Player/Device");
        Assert.Same(device, OptionsTests.Focus);
        var rows = OptionsTests.Rows("OPTIONS_CONTROLS/Player/Items").Concat(OptionsTests.Rows("OPTIONS_CONTROLS/Player/InputBindings")).ToArray();
        Assert.Equal(1 + ControlsOptionsViewModel.Instance.InputBindings.Value.Count, rows.Length);
        foreach (var row in rows)
        {
            MenuTests.Tap(KeyCode.DownArrow);
            Assert.Same(row, OptionsTests.Focus);
        }
        foreach (var row in rows)
            MenuTests.Tap(KeyCode.UpArrow);
        Assert.Same(device, OptionsTests.Focus);

        // Return on the device row listens: the next device pressed becomes the player's.
        MenuTests.Tap(KeyCode.Return);
        other.SetControl(InputControlType.Action1, 1f);
        Frames(2);
        other.SetControl(InputControlType.Action1, 0f);
        Frames(2);
        Assert.Same(other, second.CurrentDevice);
        Assert.EndsWith("Other pad", entries[1].GetComponentInChildren<Text>().text);
        // Back leaves the player's controls (saving them), back again closes the options.
        MenuTests.Tap(KeyCode.Escape);
        MenuTests.Tap(KeyCode.Escape);
        Assert.Equal("MODE_SELECTION", Play.TopState);
        logged.AssertNoException();
    }
}
