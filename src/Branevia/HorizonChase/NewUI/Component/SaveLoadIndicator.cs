using Branevia.HorizonChase.Player.Persistence;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    /// <summary>
    /// When the player save data file is busy, this component will start showing an animation to indicate a disc
    /// operation is ongoing.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class SaveLoadIndicator : MonoBehaviour
    {
        /// <summary>
        /// Hash is worked out once so the per-frame SetBool does not hash the name each time.
        /// </summary>
        private int _visibleHash;

        private Animator _animator;

        private void Awake()
        {
            _visibleHash = Animator.StringToHash("visible");

            _animator = GetComponent<Animator>();

            UIManager.Instance.OnAfterViewStateChange += InstanceOnOnAfterViewStateChange;
        }

        private void InstanceOnOnAfterViewStateChange(string s, string s1, int arg3, object arg4)
        {
            // Also refreshed on a view change so the indicator is right at once, not only on the
            // next frame.
            _animator.SetBool(_visibleHash, UserProfilePersistence.Instance.IsBusy);
        }

        private void OnDestroy()
        {
            UIManager.Instance.OnAfterViewStateChange -= InstanceOnOnAfterViewStateChange;
        }

        private void Update()
        {
            _animator.SetBool(_visibleHash, UserProfilePersistence.Instance.IsBusy);
        }
    }
}
