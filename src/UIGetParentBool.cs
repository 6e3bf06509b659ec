/*
 * Each LateUpdate sets an Animator bool to whether the nearest UISetParentBool on this object or a
 * parent is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGetParentBool : MonoBehaviour
{
  private UISetParentBool parentComponent;
  private Animator m_animator;

  public string animatorBool;

  private int _parameterId;

  private void OnEnable()
  {
    parentComponent = GetComponentInParent<UISetParentBool>();
    m_animator = GetComponent<Animator>();
    // The hash is taken on enable, so a renamed animatorBool only takes effect after a re-enable.
    _parameterId = Animator.StringToHash(animatorBool);
  }

  private void LateUpdate()
  {
    if (parentComponent.enabled)
    {
      m_animator.SetBool(_parameterId, true);
    }
    else
    {
      m_animator.SetBool(_parameterId, false);
    }
  }
}
