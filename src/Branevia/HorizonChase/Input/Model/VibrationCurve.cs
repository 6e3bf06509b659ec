/*
 * Serializable vibration shape: an animation curve with a duration and a maximum force, both
 * defaulting to 1.
 */
using System;
using UnityEngine;

namespace Branevia.HorizonChase.Input.Model
{
    [Serializable]
    public class VibrationCurve
    {
        public AnimationCurve Curve;
        public float Duration = 1f;
        public float MaxForce = 1f;
    }
}
