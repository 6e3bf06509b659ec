/*
 * Turns global fog off while this camera renders and restores the saved setting afterwards, so
 * other cameras keep it.
 */
using UnityEngine;

public class UIDisableCameraFog : MonoBehaviour
{
  private bool revertFogState;

  private void OnPreRender()
  {
    revertFogState = RenderSettings.fog;
    RenderSettings.fog = false;
  }

  private void OnPostRender()
  {
    RenderSettings.fog = revertFogState;
  }
}
