/*
 * Describes one local player as the input layer sees them: identity, display data and network
 * state, plus the device, handler, bindings and steering wheel behind their car.
 */
using UnityEngine;
using InControl;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.HorizonChase.Input.Model
{
    public interface IInputUser
    {
        IUserId Id { get; }
        int PlayerIndex { get; set; }
        string Name { get; }
        Texture2D Picture { get; }
        EPlayerColor Color { get; }
        bool IsLoggedInToNetwork { get; }
        bool CanUseNetworkFeatures { get; }

        [ExcludeFromBinding]
        InputDevice CurrentDevice { get; set; }
        [ExcludeFromBinding]
        PlayerInputHandler PlayerInputHandler { get; set; }
        [ExcludeFromBinding]
        PlayerCarInputActions InputMapping { get; }
        [ExcludeFromBinding]
        ISteeringWheelDevice SteeringWheel { get; }

        void SaveBindings();
        /// <summary>
        /// Takes separate strengths for the small and the big rumble motor.
        /// </summary>
        void SetVibration(float smallMotor, float bigMotor);
    }
}
