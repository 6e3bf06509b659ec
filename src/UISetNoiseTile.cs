/*
 * Sets global shader values for a noise tile each frame. Normally these are tile counts from the
 * screen size plus fresh random offsets. In retroMode they are fixed at 128 tiles with offsets of
 * 1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISetNoiseTile : MonoBehaviour
{
  private float screenX;
  private float screenY;
  private float randomX;
  private float randomY;
  public bool retroMode;

  private int _lastWidth;

  public void RefreshScreenSize()
  {
    // Integer division truncates, so a 1920 by 1080 screen gives 15 by 8 tiles.
    screenX = Screen.width / 128;
    screenY = Screen.height / 128;

    _lastWidth = Screen.width;
  }

  private void Update()
  {
    // Only a width change triggers a refresh. _lastWidth starts at 0, so the first frame
    // refreshes.
    if (_lastWidth != Screen.width)
    {
      RefreshScreenSize();
    }

    if (retroMode)
    {
      Shader.SetGlobalFloat("_GlobalTileX", 128);
      Shader.SetGlobalFloat("_GlobalTileY", 128);
      Shader.SetGlobalFloat("_GlobalRandomX", 1);
      Shader.SetGlobalFloat("_GlobalRandomY", 1);
    }
    else
    {
      randomX = Random.Range(0f, 1f);
      randomY = Random.Range(0f, 1f);

      Shader.SetGlobalFloat("_GlobalTileX", screenX);
      Shader.SetGlobalFloat("_GlobalTileY", screenY);
      Shader.SetGlobalFloat("_GlobalRandomX", randomX);
      Shader.SetGlobalFloat("_GlobalRandomY", randomY);
    }
  }
}
