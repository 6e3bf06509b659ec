/*
 * Adds a car's camera offsets to a camera prefab: position to its "camera" child, rotation to the
 * prefab itself, and a position offset to its sky.
 */
using UnityEngine;

public class CarBasedCamera : MonoBehaviour
{
    public static void ApplyOffset(Transform cameraPrefab, CarModel car)
    {
        Transform cameraTransform = cameraPrefab.Find("camera");
        SkyMovementController sky = cameraPrefab.GetComponentInChildren<SkyMovementController>(true);

        cameraTransform.localPosition += car.CameraPrefabPositionOffset;
        cameraPrefab.localEulerAngles += car.CameraPrefabRotationOffset;
        sky.ApplyOffset(car.SkyPositionOffset);
    }
}
