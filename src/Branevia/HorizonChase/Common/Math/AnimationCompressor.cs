/*
 * Editor-run component that holds a source clip, a target clip and two error thresholds; it
 * declares only fields.
 */
using System;
using UnityEngine;
using Branevia.HorizonChase.Common.Math;

namespace Branevia.HorizonChase.Common.Math
{
    [ExecuteInEditMode]
    public class AnimationCompressor : MonoBehaviour
	{
		public AnimationClip SourceAsset;
		public AnimationClip TargetAsset;

		public float MaxErrorPercent = 0.05f;
		public float MinAbsoluteError = 0.1f;
    }
}
