/*
 * Shakes the object by setting its local rotation to random X and Z angles each frame, with a
 * range that grows with Speed up to 60, and resets the rotation when that range is zero.
 */
using UnityEngine;

public class CarFeedback : MonoBehaviour
{
    [HideInInspector]
    public float Speed;

    public float Intensity = 10.0f;

    // Use this for initialization
    void Start() { }

    // Update is called once per frame
    void Update()
    {
        float speedLimit = Mathf.Min(Speed, 60.0f);
        // With Intensity 10 and Speed 60 or more, the range is 60 × 0.01 = ±0.6 degrees.
        float shakeIntensity = speedLimit * (Intensity / 1000.0f);

        if (shakeIntensity > 0)
        {
            transform.localRotation = Quaternion.Euler(new Vector3(Random.Range(-shakeIntensity, shakeIntensity), 0, Random.Range(-shakeIntensity, shakeIntensity)));
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }

    }
}
