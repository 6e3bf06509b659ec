/*
 * Keeps this rect's height equal to the reference's height times its y scale plus offset, so
 * height 100, scale 2 and offset -10 give 190. Runs in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISizeFitterY : MonoBehaviour
{
  public RectTransform ref_RectTransform;
  private RectTransform m_RectTransform;
  private float m_sizeDelta;
  public float offset;

  private void Start()
  {
    m_RectTransform = GetComponent<RectTransform>();
  }

  private void OnEnable()
  {
    UpdateSize();
  }

  private void OnValidate()
  {
    if (m_RectTransform && m_RectTransform != null)
    {
      float newX = ref_RectTransform.sizeDelta.y * ref_RectTransform.localScale.y + offset;
      m_RectTransform.sizeDelta = new Vector2(m_RectTransform.sizeDelta.x, newX);
      m_sizeDelta = ref_RectTransform.sizeDelta.y;
    }
  }

  private void Update()
  {
    UpdateSize();
  }

  private void UpdateSize()
  {
    // Only a change in reference height triggers an update here; offset changes are applied
    // through OnValidate.
    if (ref_RectTransform.sizeDelta.y != m_sizeDelta && m_RectTransform != null && m_RectTransform != null)
    {
      float newX = ref_RectTransform.sizeDelta.y * ref_RectTransform.localScale.y + offset;
      m_RectTransform.sizeDelta = new Vector2(m_RectTransform.sizeDelta.x, newX);
      m_sizeDelta = ref_RectTransform.sizeDelta.y;
    }
  }
}
