/*
 * Moves the camera's x and y toward a target each frame, keeping z.
 */
using UnityEngine;

public class CupSelectTestCamera : MonoBehaviour
{
    [Header("Camera")]
    public Camera CameraObject;

    public float SmoothTime;
    public float MaxSpeed;

    private Vector3 _target;
    private Vector3 _velocityCameraPos;

    public void SetTarget(Vector3 target)
    {
        _target = target;
    }

    private void Update()
    {
        Vector3 camTransform = CameraObject.transform.position;
        // Smoothing time is deltaTime times SmoothTime, e.g. 0.02 × 10 = 0.2 s; each axis keeps
        // its velocity across frames in _velocityCameraPos.
        camTransform.x = Mathf.SmoothDampAngle(camTransform.x, _target.x, ref _velocityCameraPos.x, Time.deltaTime * SmoothTime , MaxSpeed);
        camTransform.y = Mathf.SmoothDampAngle(camTransform.y, _target.y, ref _velocityCameraPos.y, Time.deltaTime * SmoothTime , MaxSpeed);
        CameraObject.transform.position = camTransform;
    }
}
