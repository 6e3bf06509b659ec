using UnityEngine;

/// <summary>
/// Simple class to animate all the wheels.
/// Assumes the wheel mesh is imported the correct way.
/// </summary>
[ExecuteInEditMode]
public class AnimateCarWheels : MonoBehaviour
{
    /// <summary>
    /// All the car wheels.
    /// </summary>
    public Transform[] Wheels;

    /// <summary>
    /// Current wheel rotation value (standard wheel rotation on the X axis).
    /// </summary>
    public float CurrentRotation;
    /// <summary>
    /// Runs in edit mode too, so rotation previews in the editor. Every wheel gets the same X
    /// rotation with Y and Z zeroed, replacing any steering angle stored in its local rotation.
    /// </summary>
    private void Update()
    {
        foreach (Transform wheelTransform in Wheels)
        {
            if(wheelTransform == null)
                continue;

            //Set value to the wheel.
            wheelTransform.localRotation = Quaternion.Euler(CurrentRotation, 0, 0);
        }
    }
}
