/*
 * Reports the car's progress along its spline, and its current slope as a Y-axis angle, from the
 * CurvePosition on the same object.
 */
using UnityEngine;

public class EnemyCarSplineController : MonoBehaviour
{
    [SerializeField]
    private CurvePosition m_curvePosition;

    private void Awake()
    {
        // Awake replaces any serialized reference with this object's own component.
        m_curvePosition = gameObject.GetComponent<CurvePosition>();
    }

    public float GetCarPercent()
    {
        return m_curvePosition.CurrentPercent;
    }

    public Vector3 GetCarAngle()
    {
        return new Vector3(0, m_curvePosition.GetCurrentSlope(), 0);
    }
}
