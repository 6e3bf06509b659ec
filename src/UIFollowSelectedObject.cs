/*
 * Slides this rect horizontally to track the x of the UI object the EventSystem has selected.
 * Update calls Follow when the selection changes, or every frame when ForceFollow is set. Follow
 * stops any running follow coroutine and starts one that eases x by SmoothDamp each frame without
 * end. ManualControl turns off the automatic tracking, but callers can still use Follow.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class UIFollowSelectedObject : MonoBehaviour
{
  public float smoothTime = 0.1f;
  private RectTransform m_RectTransform;
  /// <summary>
  /// Holds the SmoothDamp velocity. It carries over between follow coroutines, so switching targets
  /// keeps the current motion.
  /// </summary>
  private float yVelocity;

  public float value;

  public bool ManualControl;

  private GameObject _lastSelected;
  private Coroutine _routine;

  public bool ForceFollow;

  private void Start()
  {
    m_RectTransform = GetComponent<RectTransform>();
  }

  private void Update()
  {
    if (EventSystem.current == null)
    {
      return;
    }

    if (ManualControl)
    {
      return;
    }

    if (EventSystem.current.currentSelectedGameObject != null)
    {
      RectTransform target = EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>();

      if (target != null)
      {
        if (target.gameObject != _lastSelected || ForceFollow)
        {
          _lastSelected = target.gameObject;
          Follow(target);
        }
      }
    }
  }

  public void Follow(RectTransform rectTransform)
  {
    if (_routine != null)
    {
      StopCoroutine(_routine);
    }

    _routine = StartCoroutine(InternalFollow(rectTransform));
  }

  private IEnumerator InternalFollow(RectTransform rectTransform)
  {
    while (true)
    {
      // The target's anchoredPosition is used as it is, so both rects need comparable anchors and
      // parents for their x values to line up.
      float newXPosition =
        Mathf.SmoothDamp(m_RectTransform.anchoredPosition.x, rectTransform.anchoredPosition.x, ref yVelocity,
                         smoothTime);
      m_RectTransform.anchoredPosition = new Vector2(newXPosition, m_RectTransform.anchoredPosition.y);

      yield return null;
    }

    // ReSharper disable once IteratorNeverReturns
  }
}
