/*
 * Maps a controller type and a controller button to the sprite shown for that button, stored in a
 * singleton ScriptableObject resource. The static GetImage finds the first entry for the
 * controller type. That entry's GetImage then finds the first mapping for the button and picks the
 * small or big sprite. hideBackground is false whenever no mapping is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.Pattern.Singleton;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Model
{
    [CreateAssetMenu]
    public class ControllerButtonImageMapping : SingletonResourceScriptableObject<ControllerButtonImageMapping>
    {
        [Serializable]
        public class ControllerButtonImageMappingControllerItem
        {
            public EControllerType ControllerType;
            public List<ControllerButtonImageMappingInputItem> Mappings;

            [Serializable]
            public class ControllerButtonImageMappingInputItem
            {
                public InputControlType JoystickCode;
                public Sprite BigImage;
                public Sprite SmallImage;
                
                public bool HideBackground;
            }

            /// <summary>
            /// A missing button gives null with hideBackground false. Any size other than Small
            /// selects BigImage. When codes are duplicated, the first mapping wins.
            /// </summary>
            public Sprite GetImage(InputControlType joystickCode, Model.ImageSize imageSize, out bool hideBackground)
            {
                var mapping = Mappings.FirstOrDefault(item => item.JoystickCode == joystickCode);

                if (mapping == null)
                {
                    hideBackground = false;
                    return null;
                }
                
                hideBackground = mapping.HideBackground;
                return imageSize == Model.ImageSize.Small ? mapping.SmallImage : mapping.BigImage;
            }
        }

        public List<ControllerButtonImageMappingControllerItem> ControllerTypes;

        public static Sprite GetImage(EControllerType controllerType, InputControlType joystickCode, Model.ImageSize imageSize,
            out bool hideBackground)
        {
            hideBackground = false;
            // A missing resource is logged as an error and yields null instead of throwing.
            if (Instance == null)
            {
                Debug.LogError($"[{nameof(ControllerButtonImageMapping)}] Resource not found!");
                return null;
            }
            
            var controllerItem = Instance.ControllerTypes
                .FirstOrDefault(item => item.ControllerType == controllerType);

            // When no entry matches the controller type, the null-conditional call returns null
            // and hideBackground keeps the false set above.
            return controllerItem?.GetImage(joystickCode, imageSize, out hideBackground);
        }
    }
}
