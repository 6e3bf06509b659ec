/*
 * Moves each listed transform along a path in the XZ plane, traced by two curves, and pushes it
 * sideways by its own offset. The path parameter is time over TotalTime (zero outside play mode)
 * plus Progress and the object's phase, wrapped to [0,1) and reversed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatedCurveObjectOverTime : MonoBehaviour
{
    [Range(0.0f, 2.0f)]
    public float Progress;
    public float TotalTime = 10f;
    public AnimationCurve CurveX = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve CurveZ = AnimationCurve.Linear(0, 0, 1, 1);

    public AnimatedObject[] AnimatedObjs = new AnimatedObject[0];

    public void Update()
    {
        float time = 0f;
        if (Application.isPlaying)
            time = Time.time / TotalTime;

        foreach (AnimatedObject obj in AnimatedObjs)
        {
            if (!obj.target)
                continue;

            // With time 0, Progress 0.25 and fase 0.5, 0.75 % 1 = 0.75, so both curves are
            // evaluated at 1 - 0.75 = 0.25.
            var localA = Vector3.forward * CurveZ.Evaluate(1f - (time + Progress + obj.fase) % 1f) + Vector3.right * CurveX.Evaluate(1f - (time + Progress + obj.fase) % 1f);
            var localB = Vector3.forward * CurveZ.Evaluate(1f - (time + Progress + obj.fase + 0.001f) % 1f) + Vector3.right * CurveX.Evaluate(1f - (time + Progress + obj.fase + 0.001f) % 1f);

            // The sample 0.001 ahead gives the direction of travel, and crossing it with up gives
            // the horizontal perpendicular that offset scales.
            obj.target.localPosition = localA + Vector3.Cross(localB - localA, Vector3.up).normalized * obj.offset;
        }
    }
    public void OnDrawGizmos()
    {
        for (int i = 0; i < 100; i++)
        {

            var A = i / 100f;
            var B = (i + 1) / 100f;
            Gizmos.DrawLine(
                transform.position + Vector3.forward * CurveZ.Evaluate(A) + Vector3.right * CurveX.Evaluate(A),
                transform.position + Vector3.forward * CurveZ.Evaluate(B) + Vector3.right * CurveX.Evaluate(B)
                );
        }

    }
    [System.Serializable]
    public struct AnimatedObject
    {
        public Transform target;
        public float fase;
        public float offset;
    }

}
