using System.Collections.Generic;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.HorizonChase.NewUI.Utilities;
using Branevia.UI.MVVM.Bindings.Button;
using Branevia.UI.MVVM.Bindings.Text;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The game's UI framework on the engine stand-in: MVVM bindings from view models into UI components, and menu navigation
// from a pad through the game's input module on the host's mode menu.
public class MvvmTests
{
    /// <summary>Sets the inspector fields of a component, as a scene file does.</summary>
    static T Serialized<T>(T component, string json) where T : Component
    {
        JsonUtility.FromJsonOverwrite(json, component);
        return component;
    }

    [Fact]
    public void TextBindingShowsTheViewModelValueAndFollowsItsChanges()
    {
        Fresh.Start();
        var screen = new GameObject("PlayerCount");
        screen.SetActive(false);
        screen.AddComponent<TempNumPlayersSelectionViewModel>();
        var label = new GameObject("Label", typeof(RectTransform), typeof(Text));
        label.transform.SetParent(screen.transform, false);
        Serialized(label.AddComponent<TextBinding>(), "{\"_bindingProperty\":\"NumPlayers\",\"_format\":\"{0} players\",\"_textCase\":2}");
        var text = label.GetComponent<Text>();

        screen.SetActive(true);
        Assert.Equal("1 PLAYERS", text.text);

        // At one player, 9 leaves the count at one.
        Keys.Press(KeyCode.Alpha9);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Alpha9);
        PlayerLoop.Frame();
        Assert.Equal("1 PLAYERS", text.text);

        Keys.Press(KeyCode.Alpha0);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Alpha0);
        PlayerLoop.Frame();
        Assert.Equal(2, StaticData.NumPlayers);
        Assert.Equal("2 PLAYERS", text.text);

        // Shown again, the screen reads the current count.
        screen.SetActive(false);
        StaticData.NumPlayers = 3;
        screen.SetActive(true);
        Assert.Equal("3 PLAYERS", text.text);
    }

    [Fact]
    public void AMethodThatIsNoCommandIsRefusedAgainWhenAskedASecondTime()
    {
        Fresh.Start();
        var screen = new GameObject("PlayerCount").AddComponent<TempNumPlayersSelectionViewModel>();
        for (int i = 0; i < 2; i++)
            Assert.Null(Branevia.UI.MVVM.ViewModel.GetCommandBinding(screen, screen.transform, "StopAllCoroutines", out _, out _));
    }

    [Fact]
    public void PadMovesTheModeMenuSelectionAndSelectBindingsPickTheMode()
    {
        Chain.ToTitle();
        Keys.Press(KeyCode.Return);
        PlayerLoop.Frame();
        Keys.Release(KeyCode.Return);
        Assert.True(Chain.Run(() => Chain.TopState == "PLAYERCOUNT_SELECTION", 30));
        PlayerSelectionViewModel.Instance.SelectSinglePlayer();
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        void Push(InputControlType control)
        {
            pad.SetControl(control, 1);
            PlayerLoop.Frame();
            pad.SetControl(control, 0);
            Chain.Frames(3);
        }
        GameObject Selected() => EventSystem.current.currentSelectedGameObject;

        // The menu focuses World Tour once it shows.
        Assert.True(Chain.Run(() => Selected() != null && Selected().name == "WorldTour", 30));
        Push(InputControlType.DPadDown);
        Assert.Equal("Tournament", Selected().name);
        Assert.Equal(EGameMode.Tournament, StaticData.SelectedGameMode);
        Assert.Equal(LocalizationManager.GetGameModeDescription(EGameMode.Tournament), GameObject.Find("MODE_SELECTION/Description").GetComponent<Text>().text);
        Push(InputControlType.DPadDown);
        Push(InputControlType.DPadUp);
        Push(InputControlType.DPadUp);
        Assert.Equal("WorldTour", Selected().name);
        Assert.Equal(EGameMode.Campaign, StaticData.SelectedGameMode);
    }
}
