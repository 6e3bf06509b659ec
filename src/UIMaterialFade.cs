/*
 * Copies the alpha of the nearest CanvasGroup above into a material float, so this renderer fades
 * with the group. OnEnable writes it at once.
 */
using UnityEngine;

public class UIMaterialFade : MonoBehaviour
{
  public string parameter;
  private Renderer m_renderer;
  private CanvasGroup m_canvasGroup;

  private void OnEnable()
  {
    m_canvasGroup = GetComponentInParent<CanvasGroup>();
    m_renderer = GetComponent<Renderer>();
    m_renderer.material.SetFloat(parameter, m_canvasGroup.alpha);
  }

  private void Update()
  {
    m_renderer.material.SetFloat(parameter, m_canvasGroup.alpha);
  }
}
