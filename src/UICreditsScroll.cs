/*
 * Each frame sets anchored y by lerping from 0 to the rect's height plus scrollHeight. Height
 * 2000, extra 500 and progress 0.5 give 1250.
 */
using UnityEngine;

public class UICreditsScroll : MonoBehaviour
{
  [Range(0f, 1f)]  public float scrollProgress;
  private float newPos;

  private RectTransform m_recttransform;

  public float scrollHeight;

  private void Start()
  {
    m_recttransform = GetComponent<RectTransform>();
  }

  private void Update()
  {
    newPos = Mathf.Lerp(0, m_recttransform.sizeDelta.y + scrollHeight, scrollProgress);
    m_recttransform.anchoredPosition = new Vector2(m_recttransform.anchoredPosition.x, newPos);
  }
}
