/*
 * Sets up and runs the campaign-ending cutscene. On Awake it picks an ending tier from campaign
 * progress, hooks the credits-ended event to the matching completion screen, and replaces the
 * scene's placeholder car with the best player's car model, colors, wheel transforms and ending
 * shadow material. On Start it waits _startDelay seconds, then starts the animator, announces the
 * tier through a static event and plays the ending music.
 */
using System;

using UnityEngine;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.Util;
using Branevia.HorizonChase.NewUI;

namespace Branevia.HorizonChase.Manager
{
    public class CampaignEndingManager : MonoBehaviour
    {
        /// <summary>
        /// Ending tier published to listeners of OnCampaignEndingStarted and kept in
        /// CurrentEndingType.
        /// </summary>
        public enum EndingType
        {
            Easy    = 0,
            Medium  = 1,
            Hard    = 2
        }

        [SerializeField]
        private UnityEngine.GameObject _carParent = null;
        [SerializeField]
        private UnityEngine.Material _endingShadow = null;
        [SerializeField]
        private UnityEngine.AudioClip _music = null;
        [SerializeField]
        private AudioSource _musicAudioSource = null;
        [SerializeField]
        private float _startDelay = 1f;


    #region Public Properties / Variables

        /// <summary>
        /// Receives the ending tier when the cutscene actually starts, after the start delay.
        /// </summary>
        public static System.Action<EndingType> OnCampaignEndingStarted = null;
        public static EndingType CurrentEndingType { get; private set; }

    #endregion
    
    #region Private Variables
    
        private Animator _animator = null;

    #endregion


    #region Unity Methods

        private void Awake()
        {
            Init();
        }

        private void Start()
        {
            PlayCutscene();
        }

    #endregion


    #region Private Methods

        /// <summary>
        /// Tier selection runs before the car swap; both happen in Awake so the scene is ready
        /// before Start plays it.
        /// </summary>
        private void Init()
        {
            _animator = GetComponent<Animator>();

            CheckEndingType();
            LoadCar();
        }

        private void LoadCar()
        {
            // Without a recorded best player the placeholder car stays as it is.
            if(StaticData.LastRaceBestPlayer == null)
            {
                return;
            }
            
            var carCollidable = StaticData.LastRaceBestPlayer;
            string carId = StaticData.GameModeData.PlayerCars[carCollidable.PlayerId];

            // The best player's car id is looked up by the player's index in the mode's car list.
            UnityEngine.GameObject carModel = CarModelDataList.Instance.GetNamedModel(carId).ModelPrefab;

            // Removes the placeholder car, found as the object holding the first CarCollidable
            // under the car parent.
            Destroy(_carParent.GetComponentInChildren<CarCollidable>().gameObject);

            // The new model goes under the child named "car_model"; the children "shadow",
            // "shadow_low" and the wheel paths below must exist in the model, or Find returns
            // null.
            var go = GameObject.Instantiate(carModel, _carParent.transform.Find("car_model"));
            CarColorDataList.Instance.ChangePlayerColor(go.transform, carCollidable.InputUser, 0);

            var shadow = go.transform.Find("shadow").GetComponent<MeshRenderer>();
            var shadow_low = go.transform.Find("shadow_low").GetComponent<MeshRenderer>();

            var animateCarWheels = _carParent.GetComponent<AnimateCarWheels>();

            // Wheel animation is rebuilt for exactly two transforms, back and front, from the new
            // model.
            animateCarWheels.Wheels = new Transform[2];
            animateCarWheels.Wheels[0] = go.transform.Find("root/sub_root/wheels_back");
            animateCarWheels.Wheels[1] = go.transform.Find("root/sub_root/wheels_front");

            shadow.material = _endingShadow;
            shadow_low.material = _endingShadow;
        }

        private void PlayCutscene()
        {
            // The animator trigger, event and music all wait for the same delay so they start
            // together.
            EventProxy.InvokeLater(_startDelay, () =>
            {
                _animator.SetBool ("play", true);
                OnCampaignEndingStarted.SafeCall(CurrentEndingType);
                _musicAudioSource.clip = _music;
                _musicAudioSource.Play();
            }, false);
        }

        /// <summary>
        /// A null game data or 100% completion gives the Hard ending, all gold gives Medium, and
        /// anything else gives Easy. Easy alone leads to the plain completion screen when the
        /// credits end; the others lead to the gold one.
        /// </summary>
        private void CheckEndingType()
        {
            if (StaticData.GameModeData == null)
            {
                CurrentEndingType = EndingType.Hard;
                CreditsViewModel.OnEndedCredits += UIStateManager.ShowCampaignCompleteGold;

                return;
            }

            if(StaticData.GameModeData.CompletionPercentage >= 100)
            {
                CurrentEndingType = EndingType.Hard;
                CreditsViewModel.OnEndedCredits += UIStateManager.ShowCampaignCompleteGold;
            }
            else if(GameCompletionUtils.HasAllGoldInGame())
            {
                CurrentEndingType = EndingType.Medium;
                CreditsViewModel.OnEndedCredits += UIStateManager.ShowCampaignCompleteGold;
            }
            else
            {
                CurrentEndingType = EndingType.Easy;
                CreditsViewModel.OnEndedCredits += UIStateManager.ShowCampaignComplete;
            }
        }

        private void ShowCredits()
        {
            UIStateManager.ShowCreditsEnding();
        }

    #endregion
    }
}
