/*
 * Builds the live trials track list from the current season on each enable and keeps exactly one
 * track marked as selected. The choice is mirrored into LiveTrialMainTrackViewModel. Update reads
 * left, right and submit straight from the focused menu input. PlayRace acts on the track at the
 * game mode data's current race index. The selected index survives re-enables but goes back to 0
 * on the move from LIVE_TRIALS_LOADING to LIVE_TRIALS.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.HorizonChase.NewUI.Utilities;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class LiveTrialTracksViewModel : Branevia.UI.MVVM.SingletonViewModel<LiveTrialTracksViewModel>
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<IList<LiveTrialTrackSelectionModelBinding>> Tracks = new Branevia.UI.MVVM.ViewModel.PropertyBinding<IList<LiveTrialTrackSelectionModelBinding>>();

		public Texture2D GoldTrophy;

		public Texture2D SuperTrophy;

		#endregion

		/// <summary>
		/// Index into Tracks. It is reapplied on enable through HandleSelectedCallback and reset by
		/// OnAfterViewStateChange.
		/// </summary>
		private int _lastSelectedRace = 0;

		protected override void Awake()
		{
			base.Awake();

			Branevia.UI.Base.UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
		}

		private void OnEnable()
		{
			if (Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance == null)
			{
				return;
			}

			// The same list is cleared and refilled. Adding and clearing items never goes through
			// the Value setter, so ForceBindingNotification is called after the rebuild to update
			// bound views.
			if (Tracks.Value == null)
			{
				Tracks.Value = new List<LiveTrialTrackSelectionModelBinding>();
			}
			Tracks.Value.Clear();

			for (int i = 0; i < Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.RaceList.Count; i++)
			{
				LiveTrialsRace race = Branevia.HorizonChase.LiveTrials.LiveTrialsSeason.Instance.RaceList[i];

				// Each binding is built with its own index and HandleSelectedCallback, so it can
				// report that index back when it is selected.
				LiveTrialTrackSelectionModelBinding track = new LiveTrialTrackSelectionModelBinding(i, HandleSelectedCallback)
				{
					LiveTrialRaceSprite = race.RaceSprite,
					LiveTrialModeSprite = race.ModeSprite
				};

				track.IsLocked = !UserProfilePersistence.Instance.HasLiveTrialsRaceUnlocked(race.RaceItemId);
				// The trophy requires a best position of exactly 1. The super trophy also requires
				// a season prize and coins at least equal to the race's NumberOfCoins: with 20
				// coins in the race, 20 qualifies and 19 does not.
				track.HasTrophy = UserProfilePersistence.Instance.GetBestPositionInLiveTrials(race.RaceItemId) == 1;

				Race raceItem = GameItemContainer.Instance.GetGameItem<Race>(race.RaceItemId);

				if (track.HasTrophy)
				{
					track.TrophySprite = this.GoldTrophy;
					
					if (LiveTrialsSeason.Instance.HasPrize() && UserProfilePersistence.Instance.GetLiveTrialsRace(race.RaceItemId).CoinsCollected >= raceItem.NumberOfCoins)
					{
						track.HasSuperTrophy = true;
					}
				}

				Tracks.Value.Add(track);
			}
			Tracks.ForceBindingNotification();

			HandleSelectedCallback(_lastSelectedRace);
		}

		/// <summary>
		/// Runs only when a focused menu input exists and there is at least one track. If left and
		/// right are both pressed in the same frame, left wins. Submit is checked even when the
		/// selection did not move.
		/// </summary>
		private void Update()
		{
			var menuActions = InputHandler.Instance.FocusedMenuInputActions;
			if (menuActions != null && Tracks.Value != null && Tracks.Value.Count > 0)
			{
				int desiredSelectedRace = _lastSelectedRace;
				if (menuActions.LeftRepeatable.WasPressed)
				{
					desiredSelectedRace--;
				}
				else if (menuActions.RightRepeatable.WasPressed)
				{
					desiredSelectedRace++;
				}

				// Clamped so pressing past either end keeps the selection on the first or last
				// track; the list is never empty here.
				desiredSelectedRace = Mathf.Clamp(desiredSelectedRace, 0, Tracks.Value.Count - 1);

				// When the index changes, the track's own OnThisSelected runs first, then the
				// shared selection update.
				if (desiredSelectedRace != _lastSelectedRace)
				{
					Tracks.Value[desiredSelectedRace].OnThisSelected();
					HandleSelectedCallback(desiredSelectedRace);
				}

				if (menuActions.SubmitWasPressed)
				{
					PlayRace();
				}
			}
		}

		/// <summary>
		/// Passes the index to LiveTrialMainTrackViewModel with false as the second argument,
		/// stores it, and marks only the matching track as selected.
		/// </summary>
		private void HandleSelectedCallback(int index)
		{
			if (LiveTrialsSeason.Instance == null)
			{
				return;
			}

			Branevia.UI.MVVM.SingletonViewModel<LiveTrialMainTrackViewModel>.Instance.SetCurrentRace(index, false);
			_lastSelectedRace = index;
			for (int i = 0; i < Tracks.Value.Count; i++)
			{
				Tracks.Value[i].SetSelected(index == i);
			}
		}

		/// <summary>
		/// The track is taken from the game mode data's CurrentRaceIndex, not from
		/// _lastSelectedRace. Its submit signal fires even when the track is locked, but a locked
		/// track returns before the race is played.
		/// </summary>
		public void PlayRace()
		{
			Tracks.Value[(Branevia.HorizonChase.Data.StaticData.GameModeData as LiveTrialsGameModeData).CurrentRaceIndex].OnSubmitSignal.Dispatch();

			if (Tracks.Value[(Branevia.HorizonChase.Data.StaticData.GameModeData as LiveTrialsGameModeData).CurrentRaceIndex].IsLocked)
			{
				return;
			}

			Branevia.UI.MVVM.SingletonViewModel<LiveTrialMainTrackViewModel>.Instance.PlayRace();
		}

        public void ReturnToModeSelection()
        {
            UIStateManager.ChangeState("MODE_SELECTION");
        }

        /// <summary>
        /// Only the loading to live trials transition resets the selection to the first track;
        /// every other transition is ignored.
        /// </summary>
        private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
		{
			if (fromState == "LIVE_TRIALS_LOADING" && toState == "LIVE_TRIALS")
			{
				_lastSelectedRace = 0;
				return;
			}
		}
	}
}
