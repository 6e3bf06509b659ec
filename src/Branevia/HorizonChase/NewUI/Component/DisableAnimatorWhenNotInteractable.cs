/*
 * Turns the Animator off once the Selectable has stayed non-interactable for longer than
 * TimeBeforeDisabling seconds, and turns it back on as soon as the Selectable becomes interactable
 * again. Update polls the Selectable every frame, and RefreshState can also be called from
 * outside, which is why both paths initialize lazily. The _wasDisabled flag records that this
 * component switched the Animator off, so it only re-enables an Animator it disabled itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(Selectable))]
    public class DisableAnimatorWhenNotInteractable : MonoBehaviour
    {
        private Animator _animator;
        private bool _initialized;
        private Selectable _selectable;
        private bool _wasDisabled;


        /// <summary>
        /// Measured in unscaled seconds, so pausing time scale does not delay it; with the default
        /// of 1, the Animator stops on the first frame at which the accumulated time passes 1
        /// second.
        /// </summary>
        public float TimeBeforeDisabling = 1;
        private float _timeNotInteractable;

        /// <summary>
        /// Lazy setup lets RefreshState be called before this component's first Update.
        /// </summary>
        private void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _animator = GetComponent<Animator>();
            _selectable = GetComponent<Selectable>();
        }

        private void OnDisable()
        {
            // Restoring the Animator on disable and zeroing the timer means the object comes back
            // animated and starts counting from zero.
            if (_wasDisabled)
            {
                _animator.enabled = true;
            }
            _wasDisabled = false;
            _timeNotInteractable = 0;
        }


        public void RefreshState(bool isInteractable)
        {
            Initialize();

            if (!isInteractable)
            {
                _timeNotInteractable += Time.unscaledDeltaTime;

                // Requiring the Animator to be enabled means one switched off elsewhere is never
                // marked as ours and so is never turned back on here.
                if (!_wasDisabled && _animator.enabled && _timeNotInteractable > TimeBeforeDisabling)
                {
                    _animator.enabled = false;
                    _wasDisabled = true;
                }
            }
            else
            {
                _timeNotInteractable = 0;

                if (_wasDisabled)
                {
                    _animator.enabled = true;
                    _wasDisabled = false;
                }
            }
        }

        private void Update()
        {
            Initialize();
            RefreshState(_selectable.interactable);
        }
    }
}
