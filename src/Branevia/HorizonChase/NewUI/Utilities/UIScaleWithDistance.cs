/*
 * Each frame sets a uniform local scale from the curve evaluated at the object's world z, so
 * curve(5) = 0.5 gives scale 0.5.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Utilities
{
  public class UIScaleWithDistance : MonoBehaviour
  {
    public AnimationCurve curve;

    private Vector3 distance;

    private void LateUpdate()
    {
      distance = transform.position;

      transform.localScale = curve.Evaluate(distance.z) * Vector3.one;
    }
  }
}
