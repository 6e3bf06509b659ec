/*
 * Eases a ScrollRect along one axis, chosen by Direction, toward a normalized target given through
 * SetNormalizedTarget. Each enable clears any earlier target and, unless KeepLastPosition is set,
 * puts the scroll at StartingPosition. The first LateUpdate that runs with a target after an
 * enable jumps straight to it. Later frames move part of the way with Mathf.Lerp, using unscaled
 * time so the scroll still moves while the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [RequireComponent(typeof(ScrollRect))]
    public class LerpScrollRect : MonoBehaviour
    {
        public float LerpSpeed = 1.5f;
        public float StartingPosition = 1f;
        public bool KeepLastPosition = true;

        public EScrollDirection Direction;

        private ScrollRect _scrollRect
        {
            get
            {
                return GetComponent<ScrollRect>();
            }
        }
        private float _currentTarget;
        private bool _firstTime;
        private bool _hasSetTarget;

        public void SetNormalizedTarget(float factor)
        {
            _currentTarget = factor;
            _hasSetTarget = true;
        }

        void OnEnable()
        {
            _firstTime = true;
            // Clearing this makes the scroll stay still until SetNormalizedTarget is called again
            // after this enable.
            _hasSetTarget = false;
            if (Direction == EScrollDirection.Horizontal && KeepLastPosition == false)
            {
                _scrollRect.horizontalNormalizedPosition = StartingPosition;
            }

            if (Direction == EScrollDirection.Vertical && KeepLastPosition == false)
            {
                _scrollRect.verticalNormalizedPosition = StartingPosition;
            }
        }

        void LateUpdate()
        {
            if (_scrollRect == null || _hasSetTarget == false) return;

            if (Direction == EScrollDirection.Horizontal)
            {
                // With LerpSpeed 1.5 and a 0.02 s frame, t is 0.03, so each frame covers 3% of the
                // remaining distance. Mathf.Lerp clamps t to 1, so a long frame lands exactly on
                // the target.
                _scrollRect.horizontalNormalizedPosition = _firstTime
                    ? _currentTarget
                    : Mathf.Lerp(_scrollRect.horizontalNormalizedPosition, _currentTarget,
                        LerpSpeed*Time.unscaledDeltaTime);
            }
            else
            {
                _scrollRect.verticalNormalizedPosition = _firstTime
                    ? _currentTarget
                    : Mathf.Lerp(_scrollRect.verticalNormalizedPosition, _currentTarget,
                        LerpSpeed*Time.unscaledDeltaTime);
            }

            _firstTime = false;
        }
    }
}
