/*
 * Plays the credits animation and raises OnEndedCredits when the player backs out or the animator
 * enters a state that reports to this handler. Fast forward is enabled only after
 * _fastForwardDelay seconds, scheduled from Start. After that, holding Submit sets the animator's
 * "speed" float to _fastForwardSpeed (3 by default) and releasing it returns the speed to 1.
 */
using System;
using Branevia.Animation;
using Branevia.UI.MVVM;
using Branevia.Util;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CreditsViewModel : Branevia.UI.MVVM.ViewModel, IAnimatorStateEnterHandler
    {
        public static event Action OnEndedCredits;

        [SerializeField] private float _fastForwardSpeed = 3f;
        [SerializeField, Tooltip("Sets a delay before enabling fast forward in credits animation.")] private float _fastForwardDelay = 4f;
        
        private Animator _animator;
        private bool _canFastForward = false;
        private bool _isFastForwarding = false;

        private void Start()
        {
            _animator = GetComponent<Animator>();
            EnableFastForward();
        }

        private void Update()
        {
            FastForwardCredits();
        }

        private void FastForwardCredits()
        {
            if (!_canFastForward)
            {
                return;
            }

            // _isFastForwarding makes the speed change only on press and release, not every frame.
            if (!_isFastForwarding && InputHandler.Instance.FocusedMenuInputActions.Submit.IsPressed)
            {
                _animator.SetFloat("speed", _fastForwardSpeed);
                _isFastForwarding = true;
            }
            else if (_isFastForwarding && !InputHandler.Instance.FocusedMenuInputActions.Submit.IsPressed)
            {
                _animator.SetFloat("speed", 1f);
                _isFastForwarding = false;
            }
        }

        public void Back()
        {
            OnEndedCredits.SafeCall();
        }

        private void EnableFastForward()
        {
            EventProxy.InvokeLater(_fastForwardDelay, () =>
            {
                _canFastForward = true;
            });
        }

        public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            OnEndedCredits.SafeCall();
        }
    }
}
