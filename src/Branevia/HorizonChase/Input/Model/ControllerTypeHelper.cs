/*
 * Converts InControl devices or device styles into the game's EControllerType and classifies
 * controller types. Keyboard-class devices become Keyboard, the PlayStation styles become
 * Playstation, and every other style, unknown ones included, falls to Xbox. Neither conversion
 * ever yields a Switch type.
 */
using InControl;

namespace Branevia.HorizonChase.Input.Model
{
    public static class ControllerTypeHelper
    {
        /// <summary>
        /// A null device gives None. The keyboard class is checked before the style, so a keyboard
        /// never maps to Xbox or Playstation.
        /// </summary>
        public static EControllerType FromInControlDevice(InputDevice device)
        {
            if (device == null)
                return EControllerType.None;
            
            if (device.DeviceClass == InputDeviceClass.Keyboard)
                return EControllerType.Keyboard;
            
            switch (device.DeviceStyle)
            {
                case InputDeviceStyle.PlayStation2:
                case InputDeviceStyle.PlayStation3:
                case InputDeviceStyle.PlayStation4:
                case InputDeviceStyle.PlayStationVita:
                case InputDeviceStyle.PlayStationMove:
                    return EControllerType.Playstation;
                
                case InputDeviceStyle.Xbox360:
                case InputDeviceStyle.XboxOne:
                // default shares the Xbox result, so an unrecognised pad style reports Xbox.
                default:
                    return EControllerType.Xbox;
            }
        }
        
        /// <summary>
        /// Same mapping as above, taken from a style and class instead of a device. It never
        /// returns None.
        /// </summary>
        public static EControllerType FromInControlDeviceStyle(InputDeviceStyle deviceStyle, 
            InputDeviceClass deviceClass, InputDevice device = null)
        {
            if (deviceClass == InputDeviceClass.Keyboard)
                return EControllerType.Keyboard;
            
            switch (deviceStyle)
            {
                case InputDeviceStyle.PlayStation2:
                case InputDeviceStyle.PlayStation3:
                case InputDeviceStyle.PlayStation4:
                case InputDeviceStyle.PlayStationVita:
                case InputDeviceStyle.PlayStationMove:
                    return EControllerType.Playstation;
                
                case InputDeviceStyle.Xbox360:
                case InputDeviceStyle.XboxOne:
                default:
                    return EControllerType.Xbox;
            }
        }

        /// <summary>
        /// Only the four listed values count as joysticks; any other value, Keyboard and None
        /// included, gives false.
        /// </summary>
        public static bool IsJoystick(this EControllerType controllerType)
        {
            switch (controllerType)
            {
                case EControllerType.SwitchFull:
                case EControllerType.SwitchJoyCon:
                case EControllerType.Playstation:
                case EControllerType.Xbox:
                    return true;
            }

            return false;
        }
        
        public static bool IsKeyboard(this EControllerType controllerType)
        {
            switch (controllerType)
            {
                case EControllerType.Keyboard:
                    return true;
            }

            return false;
        }
    }
}
