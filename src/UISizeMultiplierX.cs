/*
 * On validate and each LateUpdate, sets the LayoutElement's preferred width to (reference width ×
 * x scale + offset) × multiplier. For example, 100, 1, 20 and 1.5 give 180.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISizeMultiplierX : MonoBehaviour
{
  public RectTransform ref_RectTransform;
  private LayoutElement m_LayoutElement;
  public float offset;
  public float multiplier = 1f;

  private void Awake()
  {
    m_LayoutElement = GetComponent<LayoutElement>();
  }

  private void OnValidate()
  {
    UpdateSize();
  }

  private void LateUpdate()
  {
    UpdateSize();
  }

  private void UpdateSize()
  {
    // Skips the update until both the layout element and the reference exist.
    if (m_LayoutElement && ref_RectTransform)
    {
      m_LayoutElement.preferredWidth = (ref_RectTransform.sizeDelta.x * ref_RectTransform.localScale.x + offset) * multiplier;
    }
  }
}
