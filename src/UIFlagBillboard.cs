/*
 * Turns the object every frame to face billboardCamera, using the camera's up.
 */
using UnityEngine;

public class UIFlagBillboard : MonoBehaviour
{
  public Camera billboardCamera;

  private void Update()
  {
    transform.LookAt(billboardCamera.transform.position, billboardCamera.transform.up);
  }
}
