/*
 * Starts the camera's intro animation once a race finishes loading, by setting Animator bool
 * parameters: start_tournament in tournament mode, start otherwise. The component listens for
 * LoadingManager's race-loaded event only while enabled, and it clears both parameters on enable
 * and disable so the animation can fire again on a later load. In test mode, Start calls the
 * handler directly without waiting for the event.
 */
using UnityEngine;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;

namespace Branevia.HorizonChase.Misc
{
    public class CameraStartAnimation : MonoBehaviour
    {
        private Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        void OnEnable()
        {
            LoadingManager.Instance.OnLoadRaceEnded += OnLoadRaceEnded;
            _startAnimation = false;
            _startTournamentAnimation = false;
        }

        void OnDisable()
        {
            LoadingManager.Instance.OnLoadRaceEnded -= OnLoadRaceEnded;
            _startAnimation = false;
            _startTournamentAnimation = false;
        }

        void Start()
        {
            if (RRApplication.Instance.IsTestMode)
            {
                OnLoadRaceEnded();
            }
        }

        private void OnLoadRaceEnded()
        {
            if (StaticData.SelectedGameMode == EGameMode.Tournament)
            {
                _startTournamentAnimation = true;
            }
            else
            {
                _startAnimation = true;
            }
        }

        /// <summary>
        /// These are write-only properties that forward straight to the Animator, so Awake must
        /// have fetched it before OnEnable first sets them.
        /// </summary>
        private bool _startAnimation
        {
            set
            {
                _animator.SetBool("start", value);
            }
        }

        private bool _startTournamentAnimation
        {
            set
            {
                _animator.SetBool("start_tournament", value);
            }
        }
    }
}
