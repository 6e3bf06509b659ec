/*
 * Drives the UI that floats over a car: a ghost marker, a coloured arrow over other players' cars,
 * speech bubbles, and input prompts for a first race. Initialize must run once; it picks the view
 * type and destroys the child objects that type does not use. For the local player's car, car
 * events feed DisplayMessage, which filters each request and then draws a speech key without
 * replacement. DisplayMessage also raises the speech controller's per-player event, so views that
 * show the same player as another player's car display the line too. Each frame, Update advances
 * the acceleration, brake and nitro prompts, and each prompt records itself as seen in the user
 * profile once it is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM;
using Branevia.UI.Base;
using com.branevia.retroracers.model.item.game.extras;
using UnityEngine;
using Branevia.HorizonChase.Data;

namespace Branevia.HorizonChase.NewUI.ViewModel
{

	public class CarUIViewModel : Branevia.UI.MVVM.ViewModel
	{
		/// <summary>
		/// Chooses which child objects survive Initialize and which events are subscribed.
		/// </summary>
		public enum ViewType
		{
			PlayerCar,
			AnotherPlayerCar,
			Ghost
		}

		/// <summary>
		/// These children are destroyed in Initialize when the chosen view type does not use them,
		/// so each may be null afterwards.
		/// </summary>
		[SerializeField] private GameObject _ghostObj;
		[SerializeField] private GameObject _textBubbleLeftObj;
		[SerializeField] private GameObject _textBubbleRightObj;
		[SerializeField] private GameObject _playerArrowObj;
		[SerializeField] private GameObject _tutorialObj;

		/// <summary>
		/// The button must be held without a break: releasing it resets the timer to zero.
		/// </summary>
		[Header("Tutorial")]
		[Tooltip("Amount of time in seconds that the acceleration button must be pressed before the input prompt is hidden.")]
		public float AccelMaxTime = 2f;

		[Tooltip("Amount of time in seconds that the brake button must be pressed before the input prompt is hidden.")]
		public float BrakeMaxTime = 2f;

		[Tooltip("Brake prompt shows only when the car's lateral position is above this threshold (Opposite direction of the curve).")]
		public float BrakeLateralThreshold = 2f;

		[Tooltip("Curve force minimum to enable the brake input prompt.")]
		public float BrakeMinCurveForce = 2f;

		[Tooltip("Curve force maximum to enable the nitro input prompt.")]
		public float NitroMaxCurveForce = 2f;

		#region ViewModels

		public PropertyBinding<EPlayerColor> ArrowColor;
		public PropertyBinding<bool> Arrow;
		public PropertyBinding<bool> Ghost;
		public PropertyBinding<bool> ShowSpeechLeft;
		public PropertyBinding<bool> ShowSpeechRight;
		public PropertyBinding<string> TextSpeechLeft;
		public PropertyBinding<string> TextSpeechRight;
		public PropertyBinding<bool> TutorialAccelerationActive;
		public PropertyBinding<bool> TutorialBrakingActive;
		public PropertyBinding<bool> TutorialNitroActive;
		public PropertyBinding<Sprite> TutorialAccelerationImage;
		public PropertyBinding<Sprite> TutorialBrakingImage;
		public PropertyBinding<Sprite> TutorialNitroImage;
		public PropertyBinding<InputButton> AccelerateButton;
		public PropertyBinding<InputButton> BrakeButton;
		public PropertyBinding<InputButton> NitroButton;

        #endregion

        /// <summary>
        /// Looked up again on every access through _playerCar.PlayerId, so it only works after
        /// Initialize has assigned a car.
        /// </summary>
        private IInputUser _user => InputHandler.Instance.Players[_playerCar.PlayerId].User;

        /// <summary>
        /// Keys for each speech type, drawn without replacement by GetSpeechKey; once a type's list
        /// is empty, that type is never shown again on this view.
        /// </summary>
        private Dictionary<SpeechController.SpeechType, List<string>> _availableSpeechKeys;
		/// <summary>
		/// Set in DoDisplayMessage and cleared by HideMessage four seconds later; while it is set,
		/// DisplayMessage rejects every request.
		/// </summary>
		private bool _isShowingMessage;
		private float _lastSpeechTime;

		private PlayerCar _playerCar;
		private SpeechController _speech;
		private ViewType Type;
		private Vector3 Offset;
		private bool _turnOnTutorial;
		private float _accelCurrentTime;
		private float _brakeCurrentTime;
		/// <summary>
		/// Captured in Initialize before any mirroring, so the flip always uses the unmirrored
		/// width.
		/// </summary>
		private float _originalScale;

		private void Update()
		{
			UpdateTutorial();
		}

        private void OnEnable()
        {
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        private void OnDisable()
        {
            UIManager.Instance.OnAfterViewStateChange -= OnAfterViewStateChange;
        }

        /// <summary>
        /// Mirror mode can only change in an options view, so the scale is rechecked only when
        /// leaving a state whose name starts with OPTIONS.
        /// </summary>
        private void OnAfterViewStateChange(string from, string to, int layer, object context)
        {
            if (from.StartsWith("OPTIONS"))
            {
                RefreshConfigurations();
            }
        }

        private void RefreshConfigurations()
        {
            // Example: an original x scale of 1.5 becomes -1.5 with mirror mode on and 1.5 with it
            // off; y and z are kept.
            transform.localScale = new Vector3((UserProfilePersistence.Instance.IsExtraUnlockableEnabled(ExtraUnlockable.MirrorMode) ? -_originalScale : _originalScale), transform.localScale.y, transform.localScale.z);
        }

        public void Initialize(ViewType type, Vector3 offset)
		{
			Type = type;
			transform.localPosition += offset;

			_speech = SpeechController.Instance;
			// Must be read before RefreshConfigurations, otherwise a mirrored scale would be
			// stored as the original.
			_originalScale = transform.localScale.x;

			RefreshConfigurations();

			switch (Type)
			{
				case ViewType.PlayerCar:
					{
						// Requires a PlayerCarTrackView among the parents; only this case starts
						// the tutorial and the random speech loop.
						_playerCar = GetComponentInParent<PlayerCarTrackView>().Track.PlayerCar;
						_availableSpeechKeys = SpeechController.Instance.InitializeKeyDictionary(_playerCar.PlayerView.CarModelId);

						transform.localPosition += _playerCar.View.Controller.CarModel.CarUIOffset;
						_playerCar.OnOvertake += HandleOnOvertake;
						_playerCar.OnPlayerChangePosition += HandlePlayerPositionChange;
						_playerCar.OnNitro += HandleOnNitro;
						_playerCar.OnNitroFail += HandleOnOutOfNitro;
						_playerCar.OnCarCollision += HandleCrash;
						TurnOnTutorial();
						StartCoroutine(StartRandomSpeech());

						DestroyObj(_ghostObj);
						DestroyObj(_playerArrowObj);
					}
					break;
				case ViewType.AnotherPlayerCar:
					{
						// The as-cast yields null when the controller is not a PlayerCar; the
						// early return then leaves the arrow off and keeps the ghost and tutorial
						// objects.
						var anotherPlayercar = transform.parent.GetComponent<AnotherPlayerCarTrackView>().Controller as PlayerCar;
						_playerCar = anotherPlayercar;
						if (anotherPlayercar == null)
						{
							return;
						}
						ArrowColor.Value = anotherPlayercar.PlayerGameplayData.PlayerColor;
						Arrow.Value = true;
						_speech.OnShowSpeech[_playerCar.PlayerId] += ShowAnotherCarSpeech;

						DestroyObj(_ghostObj);
						DestroyObj(_tutorialObj);
					}
					break;
				case ViewType.Ghost:
					{
						Ghost.Value = true;

						DestroyObj(_textBubbleLeftObj);
						DestroyObj(_textBubbleRightObj);
						DestroyObj(_playerArrowObj);
						DestroyObj(_tutorialObj);
					}
					break;
			}
		}

		private void DestroyObj(GameObject obj)
		{
			if (obj != null)
			{
				Destroy(obj);
			}
		}

		/// <summary>
		/// If the user has already seen every prompt, _turnOnTutorial stays false and
		/// UpdateTutorial never does anything for this view.
		/// </summary>
		private void TurnOnTutorial()
		{
			if (!UserProfilePersistence.Instance.HasSeenAllInputTutorials(_user))
			{
				_turnOnTutorial = true;

				AccelerateButton.Value = new InputButton(_user.InputMapping.Accelerate.Bindings, _user.CurrentDevice);
				BrakeButton.Value = new InputButton(_user.InputMapping.Brake.Bindings, _user.CurrentDevice);
				NitroButton.Value = new InputButton(_user.InputMapping.Nitro.Bindings, _user.CurrentDevice);
			}
		}

		private void UpdateTutorial()
		{
			// While the race has not started, is paused or is loading, nothing runs and the hold
			// timers keep their values.
			if (!_turnOnTutorial || !RRApplication.Instance.Game.HasGameStarted || TimeManager.isPaused || LoadingManager.IsLoadingScene)
			{
				return;
			}
			UpdateAccelerationTutorial();
			UpdateBrakeTutorial();
			UpdateNitroTutorial();
		}

		private void UpdateAccelerationTutorial()
		{
			if (!UserProfilePersistence.Instance.HasSeenAccelerationTutorial(_user))
			{
				// We don't wanna show it with a wheel
				if (InputHandler.Instance.Players[_playerCar.PlayerId].User.SteeringWheel != null)
				{
					return;
				}

				// Outside the first campaign cup the prompt is marked seen at once, so it never
				// appears there.
				if (StaticData.GameModeData.Mode != EGameMode.Campaign || StaticData.Race.CupId != "01_california")
				{
					TutorialAccelerationActive.Value = false;
					UserProfilePersistence.Instance.SetHasSeenAccelerationTutorial(_user, true);
					return;
				}

				var isPressed = InputHandler.Instance.Players[_playerCar.PlayerId].GameplayActions.Accelerate.IsPressed;
				if (!isPressed)
				{
					TutorialAccelerationActive.Value = true;
					_accelCurrentTime = 0;
				}
				else
				{
					// Example: with AccelMaxTime 2, holding for 1.5 s and then releasing resets
					// the timer; only an unbroken 2 s hides the prompt for good.
					_accelCurrentTime += TimeManager.deltaTime;

					if (_accelCurrentTime >= AccelMaxTime)
					{
						TutorialAccelerationActive.Value = false;
						UserProfilePersistence.Instance.SetHasSeenAccelerationTutorial(_user, true);
					}
				}
			}
		}

		private void UpdateBrakeTutorial()
		{
			if (!UserProfilePersistence.Instance.HasSeenBrakeTutorial(_user))
			{
				// We don't wanna show it with a wheel
				if (InputHandler.Instance.Players[_playerCar.PlayerId].User.SteeringWheel != null)
				{
					return;
				}

				if (StaticData.GameModeData.Mode != EGameMode.Campaign || StaticData.Race.CupId != "01_california")
				{
					TutorialBrakingActive.Value = false;
					UserProfilePersistence.Instance.SetHasSeenBrakeTutorial(_user, true);
					return;
				}

				var isPressed = InputHandler.Instance.Players[_playerCar.PlayerId].GameplayActions.Brake.IsPressed;
				if (!isPressed)
				{
					// Releasing only resets the timer; whether the prompt shows is decided
					// separately from curvature below.
					_brakeCurrentTime = 0f;
				}
				else
				{
					_brakeCurrentTime += TimeManager.deltaTime;

					if (_brakeCurrentTime >= BrakeMaxTime)
					{
						TutorialBrakingActive.Value = false;
						UserProfilePersistence.Instance.SetHasSeenBrakeTutorial(_user, true);
						return;
					}
				}

				// The prompt shows when the car sits outside the curve. Example: with both
				// settings at 2, a curvature of 3 and a lateral offset of -2.5 shows it; a
				// curvature of -3 needs an offset above 2.
				TutorialBrakingActive.Value = ((_playerCar.Evaluator.GetCurrentCurvatureHorizontal() >= BrakeMinCurveForce && _playerCar.LateralOffset < -BrakeLateralThreshold) || (_playerCar.Evaluator.GetCurrentCurvatureHorizontal() <= -BrakeMinCurveForce && _playerCar.LateralOffset > BrakeLateralThreshold));
			}
		}

		private void UpdateNitroTutorial()
		{
			if (!UserProfilePersistence.Instance.HasSeenNitroTutorial(_user))
			{
				// A single press of nitro marks the prompt seen; no hold time is needed.
				if (StaticData.GameModeData.Mode != EGameMode.Campaign || StaticData.Race.CupId != "01_california" || InputHandler.Instance.Players[_playerCar.PlayerId].GameplayActions.Nitro.IsPressed)
				{
					UserProfilePersistence.Instance.SetHasSeenNitroTutorial(_user, true);
					TutorialNitroActive.Value = false;
					return;
				}

				// Only evaluated on the last lap. Example: with NitroMaxCurveForce 2, a curvature
				// of 1.2 shows the prompt and 2.5 hides it; before the last lap the value is left
				// as it was.
				if (_playerCar.CurrentLap == RRApplication.Instance.Game.TotalLaps)
				{
					TutorialNitroActive.Value = (_playerCar.Evaluator.GetCurrentCurvatureHorizontal() <= NitroMaxCurveForce && _playerCar.Evaluator.GetCurrentCurvatureHorizontal() >= -NitroMaxCurveForce);
				}
			}
		}

		#region Car Messages

			/// <summary>
			/// Shows the line directly, without the filters in DisplayMessage and without raising
			/// the event again.
			/// </summary>
			private void ShowAnotherCarSpeech(string line, SpeechController.SpeechSide side)
			{
				ShowMessage(line, side);
			}

			/// <summary>
			/// Only reaching first place triggers speech; other position changes are ignored.
			/// </summary>
			private void HandlePlayerPositionChange(int position)
			{
				if (position == 1)
				{
					DisplayMessage(SpeechController.SpeechType.first_place);
				}
			}

			private void HandleCrash()
			{
				DisplayMessage(SpeechController.SpeechType.crash);
			}

			/// <summary>
			/// Runs until this component's coroutines stop. It checks whether the game's PlayerCar
			/// is accelerating, so no random line is attempted while that car is not accelerating.
			/// </summary>
			private IEnumerator StartRandomSpeech()
			{
				while (true)
				{
					yield return new WaitForSeconds(_speech.SecondsBetweenRandomSpeeches); //If this is every tick, performance dies

					// There's no need to show it on the podium
					if (RRApplication.Instance != null && RRApplication.Instance.Game.PlayerCar.IsAccelerating)
					{
						DisplayMessage(SpeechController.SpeechType.random);
					}
				}
			}

			private void HandleOnOvertake()
			{
				DisplayMessage(SpeechController.SpeechType.overtake);
			}

			private void HandleOnNitro(int numbersLeft)
			{
				DisplayMessage(SpeechController.SpeechType.nitro);
			}

			private void HandleOnOutOfNitro()
			{
				DisplayMessage(SpeechController.SpeechType.out_of_nitros);
			}

			/// <summary>
			/// Filters run in order: speech setting and results screen, busy flag, minimum delay,
			/// then remaining keys and chance. Example: with MinDelayBetweenSpeeches 5 and the last
			/// line at 10 s, a request at 13 s is dropped. With a chance of 0.3, Random.value
			/// passes about 30% of the time.
			/// </summary>
			private void DisplayMessage(SpeechController.SpeechType speechType)
			{
				if (!UserProfilePersistence.Instance.UserProfile.SpeechOn || RRApplication.Instance.Game.HasResultShown)
				{
					return;
				}
				if (_isShowingMessage)
				{
					return;
				}
				if (TimeManager.time - _lastSpeechTime < _speech.MinDelayBetweenSpeeches)
				{
					return;
				}
				if (HasSpeechesLeft(speechType) && UnityEngine.Random.value <= _speech.GetSpeechChance(speechType))
				{
					DoDisplayMessage(speechType);
				}
			}

			private void DoDisplayMessage(SpeechController.SpeechType speechType)
			{
				var key = GetSpeechKey(speechType);

				// The timestamp and busy flag are set before the event is raised, so the filters
				// already block further requests.
				_lastSpeechTime = TimeManager.time;
				_isShowingMessage = true;

				var speechSide = _speech.GetSpeechSide(key);

				_speech.OnShowSpeech[_playerCar.PlayerId].SafeCall(key, speechSide);

				ShowMessage(key, speechSide);
			}

			/// <summary>
			/// Random.Range with integers excludes the upper bound, so the index is between 0 and
			/// Count-1. The caller must check HasSpeechesLeft first, because an empty list would
			/// make the index invalid.
			/// </summary>
			private string GetSpeechKey(SpeechController.SpeechType speechType)
			{
				var speechKeys = _availableSpeechKeys[speechType];
				var speechIndex = UnityEngine.Random.Range(0, speechKeys.Count);
				var line = speechKeys[speechIndex];

				speechKeys.RemoveAt(speechIndex);

				return line;
			}

			private bool HasSpeechesLeft(SpeechController.SpeechType speechType)
			{
				return _availableSpeechKeys[speechType].Count > 0;
			}

			/// <summary>
			/// The speech subscription is removed first because it does not depend on the game
			/// object. The car-event removals are skipped when the application or game is already
			/// gone.
			/// </summary>
			private void OnDestroy()
			{
				if (Type == ViewType.AnotherPlayerCar && _playerCar != null && _speech != null)
				{
					_speech.OnShowSpeech[_playerCar.PlayerId] -= ShowAnotherCarSpeech;
				}

				if (RRApplication.Instance == null)
				{
					return;
				}

				if (RRApplication.Instance.Game == null)
				{
					return;
				}

				if (_playerCar == null)
				{
					return;
				}

				_playerCar.OnOvertake -= HandleOnOvertake;
				_playerCar.OnPlayerChangePosition -= HandlePlayerPositionChange;
				_playerCar.OnNitro -= HandleOnNitro;
				_playerCar.OnNitroFail -= HandleOnOutOfNitro;
				_playerCar.OnCarCollision -= HandleCrash;
			}

			/// <summary>
			/// A side other than Left or Right sets no text but still starts HideMessage.
			/// </summary>
			private void ShowMessage(string key, SpeechController.SpeechSide speechSide)
			{
				switch (speechSide)
				{
					case SpeechController.SpeechSide.Left:
						TextSpeechLeft.Value = TextLocalization.Localize(key);
						ShowSpeechLeft.Value = true;
						break;
					case SpeechController.SpeechSide.Right:
						TextSpeechRight.Value = TextLocalization.Localize(key);
						ShowSpeechRight.Value = true;
						break;
				}

				StartCoroutine(HideMessage(speechSide));
			}

			/// <summary>
			/// Timeline: the bubble hides at 2 s and the busy flag clears at 4 s. Local lines are
			/// therefore at least 4 s apart, or MinDelayBetweenSpeeches apart when that is longer.
			/// </summary>
			private IEnumerator HideMessage(SpeechController.SpeechSide speechSide)
			{
				yield return new WaitForSeconds(2.0f);

				switch (speechSide)
				{
					case SpeechController.SpeechSide.Left:
						ShowSpeechLeft.Value = false;
						break;
					case SpeechController.SpeechSide.Right:
						ShowSpeechRight.Value = false;
						break;
				}

				yield return new WaitForSeconds(2.0f);

				_isShowingMessage = false;
			}

		#endregion


	}

}
