/*
 * Eases a float on targetRenderer's shared material toward value, which affects every renderer
 * using that material. It hides the renderer while the float is below disableThreshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILerpSharedMaterialFloat : MonoBehaviour
{
  public string parameter;
  public float smoothTime = 0.3f;
  public float disableThreshold = 0.01f;
  public Renderer targetRenderer;
  private float newValue;
  public float value;
  private float yVelocity;

  private void Update()
  {
    newValue = Mathf.SmoothDamp(targetRenderer.sharedMaterial.GetFloat(parameter), value, ref yVelocity, smoothTime);
    targetRenderer.sharedMaterial.SetFloat(parameter, newValue);

    // This runs on this component, not on the renderer. Raising value again therefore re-enables
    // the renderer once the float reaches the threshold.
    if (newValue < disableThreshold)
    {
      targetRenderer.enabled = false;
    }
    else
    {
      targetRenderer.enabled = true;
    }
  }
}
