using System.Linq;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.Base;
using InControl;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The multiplayer login screen binds each device to a local profile through the PC platform.
public class UserLoginTests : System.IDisposable
{
    public void Dispose()
    {
        (InputHandler.Instance?.Platform as PcInputPlatform)?.LogoutAllUsers();
        for (int layer = 0; layer < UIManager.LayerCount; layer++) UIManager.Instance.DisableLayer(layer);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame();
    }

    /// <summary>The host's scenes behind the launch check, a key on the title: the player count screen.</summary>
    static PlayerSelectionViewModel Open()
    {
        Chain.ToTitle();
        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        Frames(2);
        return PlayerSelectionViewModel.Instance;
    }

    [Fact]
    public void TwoDevicesJoinThroughTheLoginScreenAndContinueToModeSelection()
    {
        var count = Open();
        var platform = (PcInputPlatform)InputHandler.Instance.Platform;
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);

        count.SelectMultiplayer();
        Frames(2);
        Assert.True(UIStateManager.IsStateActive("USER_LOGIN"));
        // D joins the left keyboard half on the first profile; space (its submit) logs that profile in on it.
        Tap(KeyCode.D);
        Tap(KeyCode.Space);
        // The pad joins, skips the taken profile and creates a new one with the default name.
        Press(pad, InputControlType.Action1);
        Press(pad, InputControlType.Action1);
        Assert.Equal(new[] { platform.DefaultUser, platform.SavedUsers[1] }, InputHandler.Instance.Players.Select(p => p.User));
        Assert.Equal(new InputDevice[] { KeyboardDevice.LeftSide, pad }, InputHandler.Instance.Players.Select(p => p.CurrentDevice));
        Assert.Equal("PLAYER 2", platform.SavedUsers[1].Name);
        Assert.Equal(2, StaticData.NumPlayers);

        // With two players in, submit again goes on to mode selection.
        Press(pad, InputControlType.Action1);
        Frames(2);
        Assert.False(UIStateManager.IsStateActive("USER_LOGIN"));
        Assert.True(UIStateManager.IsStateActive("MODE_SELECTION"));
    }

    [Fact]
    public void AProfileRenamedOnTheScreenKeepsItsNameAndADeletedOneIsGone()
    {
        var count = Open();
        var platform = (PcInputPlatform)InputHandler.Instance.Platform;
        for (int i = 0; i < 120 && platform.DefaultUser.Picture == null; i++) Frames(1); // the Steam profile is in, first in the list
        platform.CreateNewUser("ANNA");
        platform.CreateNewUser("BRUNO");
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        count.SelectMultiplayer();
        Frames(2);
        // The pad joins on the default (Steam) profile, moves down to ANNA, opens edit and renames her.
        Press(pad, InputControlType.Action1);
        Press(pad, InputControlType.DPadDown);
        Press(pad, InputControlType.DPadRight);
        Press(pad, InputControlType.Action1);
        var anna = Object.FindObjectOfType<UserLoginViewModel>().GetComponentsInChildren<UserLoginUserViewModel>().Single(item => item.User != null && item.User.Name == "ANNA");
        Assert.True(anna.IsEditing.Value);
        anna.InputField.text = "ZOE";
        Press(pad, InputControlType.Action1);
        Assert.Equal("ZOE", anna.Name.Value);
        // Back on the list, down to BRUNO, right twice to delete; it asks (cancel first), left to confirm.
        Press(pad, InputControlType.DPadLeft);
        Press(pad, InputControlType.DPadDown);
        Press(pad, InputControlType.DPadRight);
        Press(pad, InputControlType.DPadRight);
        Press(pad, InputControlType.Action1);
        Press(pad, InputControlType.DPadLeft);
        Press(pad, InputControlType.Action1);

        platform.LoadUsers();
        Assert.Equal(new[] { "ZOE" }, platform.SavedUsers.Where(user => !user.IsSteamUser).Select(user => user.Name));
    }

    static void Tap(KeyCode key)
    {
        Keys.Press(key);
        Frames(2);
        Keys.Release(key);
        Frames(2);
    }

    static void Press(InputDevice pad, InputControlType control)
    {
        pad.SetControl(control, 1f);
        Frames(2);
        pad.SetControl(control, 0f);
        Frames(2);
    }
}
