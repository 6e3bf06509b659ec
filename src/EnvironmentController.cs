using UnityEngine;

/// <summary>
/// Environment effect of a player's view that follows that player's car.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    public PlayerCar ReferenceCar { get; private set; }

    public void SetReferenceCar(PlayerCar p_car)
    {
        ReferenceCar = p_car;
    }
}
