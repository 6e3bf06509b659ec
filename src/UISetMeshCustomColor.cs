/*
 * Each LateUpdate writes customColor to _CustomColor on the TargetMaterial of the UISetMesh on
 * this object, so that material must already exist.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISetMeshCustomColor : MonoBehaviour
{
  private UISetMesh m_UISetMesh;

  public Color customColor;

  // Use this for initialization
  private void Start()
  {
    m_UISetMesh = GetComponent<UISetMesh>();
  }

  private void LateUpdate()
  {
    m_UISetMesh.TargetMaterial.SetColor("_CustomColor", customColor);
  }
}
