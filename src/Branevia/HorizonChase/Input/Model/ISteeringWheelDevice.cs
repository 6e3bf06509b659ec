/*
 * Exposes a steering wheel's direction and pedal readings, along with an Update call.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public interface ISteeringWheelDevice
    {
        float Direction { get; }
        float Accelerator { get; }
        float Brake { get; }

        void Update();
    }
}
