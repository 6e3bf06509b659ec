/*
 * Represents each half of the physical keyboard as its own InControl device with a Left or Right
 * side. Two shared instances are created statically through the private constructor. Each takes
 * its name from localization and renames itself whenever text is relocalized. Keys are assigned to
 * a half through the GetSide extension on each key.
 */
using System;
using InControl;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Branevia.HorizonChase.Input.Model
{
    public class KeyboardDevice : InputDevice
    {
        public static readonly KeyboardDevice LeftSide = new KeyboardDevice(EKeyboardSide.Left);
        public static readonly KeyboardDevice RightSide = new KeyboardDevice(EKeyboardSide.Right);

        public readonly EKeyboardSide Side;

        private KeyboardDevice(EKeyboardSide side)
        {
            Side = side;

            DeviceClass = InputDeviceClass.Keyboard;
        
            OnAttached();
            RefreshName();
            TextLocalization.OnLocalize += RefreshName;
        }

        private void RefreshName()
        {
            Name = LocalizationManager.GetKeyboardDeviceName(Side);
        }

        public bool AnyKeyPressed
        {
            get
            {
                // KeyCombo.Detect lists the keys currently held. The property is true if any of
                // them lies on this side, including keys held since earlier frames.
                var keyCombo = KeyCombo.Detect(true);
                for (var i = 0; i < keyCombo.IncludeCount; i++)
                {
                    if (keyCombo.GetInclude(i).GetSide() == Side)
                        return true;
                }

                return false;
            }
        }
        
        public bool AnyKeyWasPressed
        {
            get
            {
                var keyCombo = KeyCombo.Detect(true);
                for (var i = 0; i < keyCombo.IncludeCount; i++)
                {
                    var key = keyCombo.GetInclude(i);
                    // Unlike AnyKeyPressed, this also requires the key to have gone down this
                    // frame.
                    if (key.GetSide() == Side && KeyInfo.KeyList[(int) key].WasPressed)
                        return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Picks the keyboard half a new player is using. A left click comes first. With no key
        /// held, the result is null. Otherwise the side of the first detected key decides, and
        /// anything other than Right goes to LeftSide.
        /// </summary>
        public static KeyboardDevice Detect()
        {
            // Mouse presses are on the right side
            if (UnityEngine.Input.GetMouseButtonDown(0))
                return RightSide;
            
            var keyCombo = KeyCombo.Detect(true);

            if (keyCombo.IncludeCount == 0)
                return null;

            return keyCombo.GetInclude(0).GetSide() == EKeyboardSide.Right ? RightSide : LeftSide;
        }
    }
}
