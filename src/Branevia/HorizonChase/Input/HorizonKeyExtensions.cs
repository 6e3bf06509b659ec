/*
 * Extension helpers that attach side-aware key bindings to actions and sort each Key into the left
 * or right half of the keyboard.
 */
using InControl;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.Input
{
    public static class HorizonKeyExtensions
    {
        public static void AddHorizonKeyBinding(this PlayerAction action, Key key)
        {
            action.AddDefaultBinding(new HorizonKeyBindingSource(key));
        }

        public static EKeyboardSide GetSide(this Key key)
        {
            // Any key whose enum value lies between Insert and F15 inclusive counts as right-side,
            // along with the five keys listed below; every other key, such as Key.A, is left-side.
            if (key >= Key.Insert && key <= Key.F15)
                return EKeyboardSide.Right;

            if (key == Key.Backspace || key == Key.Return || key == Key.RightControl || key == Key.RightCommand || key == Key.RightAlt)
                return EKeyboardSide.Right;

            return EKeyboardSide.Left;
        }
    }
}
