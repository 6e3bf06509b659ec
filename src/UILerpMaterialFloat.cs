/*
 * Eases a float property of this renderer's material toward value with SmoothDamp. It reads the
 * current value back each frame, so outside writes become the new starting point.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILerpMaterialFloat : MonoBehaviour
{
  public string parameter;
  public float smoothTime = 0.3f;
  private Renderer m_renderer;
  private float newValue;
  public float value;
  private float yVelocity;

  private void OnEnable()
  {
    m_renderer = GetComponent<Renderer>();
  }

  private void Update()
  {
    // Accessing material gives this renderer its own instance, so other renderers keep their
    // values.
    newValue = Mathf.SmoothDamp(m_renderer.material.GetFloat(parameter), value, ref yVelocity, smoothTime);
    m_renderer.material.SetFloat(parameter, newValue);
  }
}
