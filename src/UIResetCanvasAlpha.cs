/*
 * Makes this object's CanvasGroup fully transparent every time the object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIResetCanvasAlpha : MonoBehaviour
{
  private CanvasGroup m_canvas;

  private void Awake()
  {
    m_canvas = GetComponent<CanvasGroup>();
  }

  private void OnEnable()
  {
    m_canvas.alpha = 0;
  }
}
