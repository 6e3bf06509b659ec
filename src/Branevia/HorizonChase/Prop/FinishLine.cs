/*
 * Drives the finish line Animator's "on" flag from the game start: the flag mirrors the started
 * state whenever the object is enabled, switches on when onGameStart fires, and the animator then
 * freezes.
 */
using UnityEngine;
using Branevia.Util;

namespace Branevia.HorizonChase.Prop
{
    [RequireComponent(typeof(Animator))]
    public class FinishLine : MonoBehaviour
    {
        private Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        void Start()
        {
            RRApplication.Instance.Game.onGameStart += GreenLight;
        }

        void OnDestroy()
        {
            // Guarded because the application or its game may already be gone when this object is
            // destroyed.
            if (RRApplication.Instance != null && RRApplication.Instance.Game != null)
                RRApplication.Instance.Game.onGameStart -= GreenLight;
        }

        void OnEnable()
        {
            _animator.SetBool("on", RRApplication.Instance.Game.HasGameStarted);
        }

        private void GreenLight()
        {
            _animator.SetBool("on", true);
            
            // Disabling waits one frame so the animator can act on the new flag before it stops
            // updating.
            EventProxy.InvokeNextFrame(() =>
            {
                _animator.enabled = false;
            });
        }
    }
}
