using System.Collections.Generic;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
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
// from a pad through the game's input module.
public class MvvmTests
{
    /// <summary>A menu screen's view model: its items' select bindings call Focus.</summary>
    class MenuViewModel : Branevia.UI.MVVM.ViewModel
    {
        public readonly List<string> Focused = new List<string>();
        public void Focus(Button item) => Focused.Add(item.name);
    }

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
    public void PadMovesTheMenuSelectionAndSelectBindingsCallTheViewModel()
    {
        Fresh.Start();
        var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
        InputManager.AttachDevice(pad);
        try
        {
            new GameObject("~InControlManager").AddComponent<InControlManager>();
            new GameObject("EventSystem", typeof(EventSystem), typeof(HorizonInputModule));
            var menu = new GameObject("Menu", typeof(RectTransform));
            menu.SetActive(false);
            var viewModel = menu.AddComponent<MenuViewModel>();
            var items = new List<Button>();
            foreach (var name in new[] { "WorldTour", "Tournament", "Options" })
            {
                var item = new GameObject(name, typeof(RectTransform), typeof(Button));
                item.transform.SetParent(menu.transform, false);
                item.transform.localPosition = new Vector3(0, -100 * items.Count, 0);
                Serialized(item.AddComponent<SelectBinding>(), "{\"_methodName\":\"Focus\"}");
                items.Add(item.GetComponent<Button>());
            }
            menu.SetActive(true);

            SelectionHelper.Select(items[0].gameObject);
            PlayerLoop.Frame();
            Assert.Same(items[0].gameObject, EventSystem.current.currentSelectedGameObject);

            void Push(InputControlType control)
            {
                pad.SetControl(control, 1);
                PlayerLoop.Frame();
                pad.SetControl(control, 0);
                PlayerLoop.Frame();
            }
            Push(InputControlType.DPadDown);
            Push(InputControlType.DPadDown);
            Push(InputControlType.DPadDown); // nothing below the last item
            Assert.Same(items[2].gameObject, EventSystem.current.currentSelectedGameObject);
            Push(InputControlType.DPadUp);
            Assert.Same(items[1].gameObject, EventSystem.current.currentSelectedGameObject);
            // SelectionHelper sends its own select event after the event system's, so the first item is focused twice.
            Assert.Equal(new[] { "WorldTour", "WorldTour", "Tournament", "Options", "Tournament" }, viewModel.Focused);
        }
        finally
        {
            InputManager.DetachDevice(pad);
        }
    }
}
