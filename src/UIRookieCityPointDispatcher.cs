/*
 * Each frame copies visibility from a UICityPointDispatcher found under this object's parent, the
 * parent itself included.
 */
using UnityEngine;

public class UIRookieCityPointDispatcher : MonoBehaviour
{
  [Range(0f, 1f)] public float visibility;
  private UICityPointDispatcher cityAnim;

  private void OnEnable()
  {
    cityAnim = transform.parent.GetComponentInChildren<UICityPointDispatcher>();
  }

  private void Update()
  {
    visibility = cityAnim.visibility;
  }
}
