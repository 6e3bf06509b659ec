/*
 * Drives the live trials loading screen. It starts season loading from the object tagged
 * Playground and animates a text of one to three dots. Once every race has both of its sprites, it
 * moves to the live trials state. While the service is connecting or has loaded season data,
 * elapsed time accumulates. Past TimeOut, updates stop and a network error popup offers a return
 * to mode selection.
 */
using System.Collections;
using System.Linq;
using Branevia.HorizonChase.LiveTrials;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LiveTrialLoadingViewModel : SingletonViewModel<LiveTrialLoadingViewModel>
	{
		public PropertyBinding<string> DotsText;

		private float _timeLeftForDot;
		public float DotPeriod = 0.3f;

		private int _dotCount;

		private bool _hasShownPopup;
		
		public float TimeOut = 10f;
		private bool _stopUpdate;
		private bool _startedDownload;
		private GameObject playground;
		private float _elapsedRetryTime = 0f;

		/// <summary>
		/// Unity runs OnEnable before Start, so on the first enable playground is still unset and
		/// ResetLiveTrials does nothing. The season then loads here.
		/// </summary>
		IEnumerator Start()
		{
			playground = GameObject.FindGameObjectWithTag("Playground");
			
			ResetLiveTrials();
			yield break;
		}
		
		private void OnEnable()
		{
			_stopUpdate = false;
			_elapsedRetryTime = 0;
			ResetLiveTrials();
		}

		private void OnDisable()
		{
			_startedDownload = false;
		}
		
		private void Update()
		{
			if (_stopUpdate)
			{
				return;
			}

			var mustForceFail = false;
			
			if ((LiveTrialsService.IsTryingToConnect || LiveTrialsService.HasLoadedSeasonData || mustForceFail))
			{
				if (Application.isEditor)
				{
					// The editor accumulates scaled time, while builds accumulate unscaled time.
					_elapsedRetryTime += Time.deltaTime;
				}
				else
				{
					_elapsedRetryTime += Time.unscaledDeltaTime;
				}
				
				if (_elapsedRetryTime > TimeOut || mustForceFail)
				{
					// Updates stay stopped until the next OnEnable clears this flag.
					_stopUpdate = true;

					//popup error for connection fail
					UIStateManager.ShowGenericPopup(EPopupType.NetworkErrorLiveTrials, ReturnToModeSelection, null, null);
					return;
				}
			}
			
			_timeLeftForDot -= Time.unscaledDeltaTime;
			if (_timeLeftForDot < 0.0f)
			{
				_timeLeftForDot = DotPeriod;
				// _dotCount cycles 0, 1, 2, showing 1, 2 or 3 dots, with a new step every
				// DotPeriod seconds of unscaled time.
				_dotCount = (_dotCount + 1) % 3;
				DotsText.Value = new string('.', _dotCount + 1);
			}

			var hasDownloadedCompetition = false;

			if (LiveTrialsSeason.Instance == null)
			{
				return;
			}

			// All returns true for an empty RaceList. While the condition holds, the state change
			// is requested every frame.
			if (LiveTrialsSeason.Instance.RaceList.All(t => t.RaceSprite != null && t.ModeSprite != null) && !hasDownloadedCompetition)
			{
				PlayerItemValidator.ValidateLiveTrialsRaces();
				
				UIStateManager.ChangeState("LIVE_TRIALS");

				// _hasShownPopup is never reset, so the popup state opens only once per component
				// lifetime.
				if (!_hasShownPopup)
				{
					_hasShownPopup = true;
					UIStateManager.ChangeState("LIVE_TRIALS_POPUP");	
				}
			}

			if (!_startedDownload && !hasDownloadedCompetition)
			{
				// This is set on the first frame that passes the season check and is cleared in
				// OnDisable.
				_startedDownload = true;
			}
		}

		public void ReturnToModeSelection()
		{
			UIStateManager.ChangeState("MODE_SELECTION");
		}
		
		private void ResetLiveTrials()
		{
			if (playground)
			{
				var playgroundSeason = playground.GetComponent<LiveTrialsSeason>();

				playgroundSeason.Activate();

				LiveTrialsService.LoadSeason(playgroundSeason);
			}
		}
	}
}
