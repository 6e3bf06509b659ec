/*
 * Keeps this rect's width equal to the reference's width times its x scale plus offset, so width
 * 200, scale 1.5 and offset 20 give 320. Runs in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISizeFitterX : MonoBehaviour
{
  public RectTransform ref_RectTransform;
  private RectTransform m_RectTransform;
  private float m_sizeDelta;
  public float offset;

  private float m_offset;

  private void Start()
  {
    m_RectTransform = GetComponent<RectTransform>();
  }

  private void OnEnable()
  {
    // This runs before Start has cached m_RectTransform, so the first apply happens on a later
    // Update.
    UpdateSize();
  }

  private void OnValidate()
  {
    if (m_RectTransform && m_RectTransform != null)
    {
      float newX = ref_RectTransform.sizeDelta.x * ref_RectTransform.localScale.x + offset;
      m_RectTransform.sizeDelta = new Vector2(newX, m_RectTransform.sizeDelta.y);
      m_sizeDelta = ref_RectTransform.sizeDelta.x;
    }
  }

  private void Update()
  {
    UpdateSize();
  }

  private void UpdateSize()
  {
    // Reapplies only when the reference width or offset has changed since the last apply. A scale
    // change alone goes unnoticed.
    if (ref_RectTransform.sizeDelta.x != m_sizeDelta || offset != m_offset)
    {
      if (m_RectTransform != null && ref_RectTransform != null)
      {
        float newX = ref_RectTransform.sizeDelta.x * ref_RectTransform.localScale.x + offset;
        m_RectTransform.sizeDelta = new Vector2(newX, m_RectTransform.sizeDelta.y);
        m_sizeDelta = ref_RectTransform.sizeDelta.x;
        m_offset = offset;
      }
    }
  }
}
