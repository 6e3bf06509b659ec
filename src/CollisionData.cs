/*
 * Groups the speed changes and side push applied when cars collide from behind or from the side,
 * with a separate loss for hitting a player's car; it declares fields only.
 */
using System.Linq;
using UnityEngine;

public class CollisionData : ScriptableObject
{
    #region Fields 0.0.0
    [Tooltip("The speed boost the car will receive when being hit from behind.")]
    public float SpeedBoost;
    [Tooltip("The speed loss the car will receive when hitting another car from behind.")]
    public float SpeedLoss;
    /// <summary>
    /// Lets hits on a player's car cost a different amount of speed than SpeedLoss does for hits on
    /// other cars.
    /// </summary>
    [Tooltip("The speed loss the car will receive when hitting a player's car from behind.")]
    public float SpeedLossHittingPlayer;
    [Tooltip("How much the car will be pushed sideways when hitting another car from the side.")]
    public float LateralForce;
    [Tooltip("The speed loss the car will receive when hitting another car sideways.")]
    public float LateralSpeedLoss;
    [Tooltip("Factor to be applied to the speed difference when calculating the final speed loss for the car.")]
    public float SpeedDifferenceFactor;
    #endregion Attributes
}
