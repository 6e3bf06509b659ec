/*
 * Scrolls the rect left at speed units per second like a marquee. It wraps back to x = 0 after
 * moving half its width and restarts at 0 whenever the selected object changes. An EventSystem
 * must exist.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIModeDescription : MonoBehaviour
{
  private RectTransform m_rectransform;
  private GameObject _lastSelectedObj;

  public float speed = 1f;

  private void Start()
  {
    m_rectransform = GetComponent<RectTransform>();
  }

  private void Update()
  {
    if (_lastSelectedObj != EventSystem.current.currentSelectedGameObject)
    {
      _lastSelectedObj = EventSystem.current.currentSelectedGameObject;

      Vector2 originalpos = new Vector2(0f, m_rectransform.anchoredPosition.y);
      m_rectransform.anchoredPosition = originalpos;
      // The rect does not move on the reset frame; scrolling resumes on the next one.
      return;
    }

    float halfWidth = m_rectransform.sizeDelta.x / 2;
    // With width 400 and speed 100, the rect reaches x = -200 after about two seconds and then
    // snaps back.
    if (Mathf.Abs(m_rectransform.anchoredPosition.x) < halfWidth)
    {
      float newPos = m_rectransform.anchoredPosition.x - speed * Time.smoothDeltaTime;
      Vector2 newPos2D = new Vector2(newPos, m_rectransform.anchoredPosition.y);
      m_rectransform.anchoredPosition = newPos2D;
    }
    else
    {
      Vector2 resetPos = new Vector2(0f, m_rectransform.anchoredPosition.y);
      m_rectransform.anchoredPosition = resetPos;
    }
  }
}
