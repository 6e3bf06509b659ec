/*
 * Shows the extra campaign tracks as a horizontally scrolled strip. `RefreshTracks`, started on
 * enable, rebuilds one binding per race with its lock state, trophy and prize-skin icon. It then
 * either reselects the last track or hands over to `UnlockTracks`, which animates races that are
 * unlocked but not yet seen. `Update` moves the selection one step left or right and submits.
 * `HandleSelectedCallback` is the shared path that scrolls the strip, updates the arrows, informs
 * `ExtraCampaignViewModel` and marks the selected binding. `_alreadySelected` blocks repeat starts
 * until the screen is enabled again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Audio;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.LiveTrials;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.Base;
using Branevia.UI.MVVM;
using DG.Tweening;
using LitJson;
using UnityEngine;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class ExtraCampaignTracksViewModel : SingletonViewModel<ExtraCampaignTracksViewModel>
	{
		public RectTransform TrackParent;

		public PropertyBinding<IList<LiveTrialTrackSelectionModelBinding>> Tracks = new PropertyBinding<IList<LiveTrialTrackSelectionModelBinding>>();

		public PropertyBinding<bool> LeftArrow;
		public PropertyBinding<bool> RightArrow;

		/// <summary>
		/// Races unlocked but not yet shown as unlocked. `RefreshTracks` fills it and
		/// `UnlockTracks` empties it.
		/// </summary>
		private List<LiveTrialTrackSelectionModelBinding> ToUnlock = new List<LiveTrialTrackSelectionModelBinding>();
		private int _lastSelectedRace = 0;
		/// <summary>
		/// Ends up as the last such race in list order, which is selected after the unlock
		/// animation.
		/// </summary>
		private int _toSelectAfterUnlock = 0;
		private bool _finishedLoadingTracks = false;

		private bool _alreadySelected;

		public Texture2D CopperTrophy;
		public Texture2D SilverTrophy;
		public Texture2D GoldTrophy;
		public Texture2D SuperTrophy;

		public Texture2D SkinLocked;
		public Texture2D SkinUnlocked;

		protected override void Awake()
		{
			base.Awake();
			UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
		}

		private void OnEnable()
		{
			EventProxy.StartCoroutine(RefreshTracks());
            // Cleared on every enable so `PlayRace` and the input in `Update` work again after
            // returning to the screen.
            _alreadySelected = false;
        }

		public void ResetLastSelected()
		{
			_lastSelectedRace = 0;
		}

		private IEnumerator RefreshTracks()
		{
			var data = StaticData.GameModeData as ExtraCampaignGameModeData;
			if (data == null)
				yield break;

			// The same list is reused and cleared rather than replaced.
			if (Tracks.Value == null)
				Tracks.Value = new List<LiveTrialTrackSelectionModelBinding>();
			Tracks.Value.Clear();
			ToUnlock.Clear();
			for (int i = 0; i < data.RaceList.Count; i++)
			{
				LiveTrialsRace race = data.RaceList[i];
				LiveTrialTrackSelectionModelBinding binding = new LiveTrialTrackSelectionModelBinding(i, HandleSelectedCallback)
				{
					LiveTrialRaceSprite = ExtraCampaignGameModeData.GetInstance().Data.OverrideRaceImages[i],
					LiveTrialModeSprite = race.ModeSprite,
					RaceId = ExtraCampaignSaveData.GetRaceSave(race.RaceItemId).RaceId
				};
				var raceSave = ExtraCampaignSaveData.GetRaceSave(race.RaceItemId);

				bool raceJustUnlocked = ExtraCampaignSaveData.IsRaceUnlocked(race.RaceItemId);
				bool seenUnlock = raceSave.SeenUnlock;

				// A race that is not unlocked stays locked. An unlocked race that has not been
				// seen also stays locked for now and is queued for the unlock animation. Only
				// seen, unlocked races show as open.
				if (!raceJustUnlocked)
				{
					binding.IsLocked = true;
				}
				else if (raceJustUnlocked && !seenUnlock)
				{
					binding.IsLocked = true;
					ToUnlock.Add(binding);
					_toSelectAfterUnlock = i;
				}
				else
				{
					binding.IsLocked = false;
				}

				// A trophy shows for best positions up to 3. A super trophy overrides the
				// position, positions 1 to 3 map to gold, silver and copper, and any other value,
				// such as 0, only logs.
				binding.HasTrophy = raceSave.BestPosition <= 3;

				if (binding.HasTrophy)
				{
					if (raceSave.HasSuperTrophy)
					{
						binding.TrophySprite = SuperTrophy;
					} else
					{
						switch (raceSave.BestPosition)
						{
							case 1:
								binding.TrophySprite = GoldTrophy;
								break;
							case 2:
								binding.TrophySprite = SilverTrophy;
								break;
							case 3:
								binding.TrophySprite = CopperTrophy;
								break;
							default:
								Debug.Log("Not expected trophy");
								break;
						}
					}
				}

				// The closure captures this race and binding. It runs once now and then once a
				// second for ten seconds, so a skin unlocked during that time updates its icon.
				System.Action UpdateSkinIconEvent = () =>
				{
					if (!string.IsNullOrEmpty(race.PrizeSkin))
					{
						binding.HasSkin = true;
						if (UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Find(x => x.SkinId == race.PrizeSkin) == null)
						{
							binding.SkinUnlockStatusSprite = SkinLocked;
						}
						else
						{
							binding.SkinUnlockStatusSprite = SkinUnlocked;
						}
					}
				};

				UpdateSkinIconEvent.SafeCall();

				StartCoroutine(UpdateSkinIconFrequently(UpdateSkinIconEvent));

				Tracks.Value.Add(binding);
			}
			
			Tracks.ForceBindingNotification();
			// With no pending unlocks, the previous selection is restored; otherwise
			// `UnlockTracks` chooses the track.
			if (ToUnlock.Count == 0)
				HandleSelectedCallback(_lastSelectedRace);
			// `Update` ignores input until this is set.
			_finishedLoadingTracks = true;
			EventProxy.StartCoroutine(UnlockTracks());
		}

		IEnumerator UpdateSkinIconFrequently(Action action)
		{
			for (int i = 0; i < 10; i++)
			{
				yield return new WaitForSeconds(1f);
				action.SafeCall();
			}
		}

		IEnumerator UnlockTracks()
		{
			if (ToUnlock.Count > 0)
			{
				DisableInputStateBased.Instance.ForceBlockInput();
			}
			else
			{
				yield break;
			}

			// Waits until layer 0 is on top, meaning no popup covers the strip.
			yield return new WaitUntil(() =>
			{
				if (UIStateManager.GetTopActiveLayer() == 0)
					return true;

				return false;
			});

			UnselectAll();
			UpdateParentPosition(_toSelectAfterUnlock);

			yield return new WaitForSeconds(1f);

			// Each queued race is opened and marked as seen by `RaceId`. One second later the last
			// new race is selected, input is unblocked and the profile is committed.
			foreach (var item in ToUnlock)
			{
				item.IsLocked = false;
				item.NotifyChangesFromOutside();
				ExtraCampaignSaveData.SetRaceUnlockAsSeen(item.RaceId);
			}

			yield return new WaitForSeconds(1f);

			HandleSelectedCallback(_toSelectAfterUnlock);
			DisableInputStateBased.Instance.ForceUnlockInput();
			ToUnlock.Clear();
			UserProfilePersistence.Instance.CommitProfile();
		}

		void Update()
		{
			if (!_finishedLoadingTracks)
				return;

			MenuInputActions inputActions = InputHandler.Instance.FocusedMenuInputActions;
			if (inputActions is null)
				return;

			if (_alreadySelected)
				return;

			int currentIndex = _lastSelectedRace;

			if (inputActions.LeftRepeatable.WasPressed)
			{
				currentIndex--;
			}
			else if (inputActions.RightRepeatable.WasPressed)
			{
				currentIndex++;
			}

			// Clamped to the track range, so pressing left at index 0 leaves the index unchanged
			// and nothing is reselected.
			currentIndex = Mathf.Clamp(currentIndex, 0, Tracks.Value.Count - 1);

			if (currentIndex != _lastSelectedRace)
			{
				Tracks.Value[currentIndex].OnThisSelected();
				HandleSelectedCallback(currentIndex);
			}

			if (inputActions.SubmitWasPressed)
			{
				PlayRace();
			}
		}

		private void HandleSelectedCallback(int index)
		{
			var data = StaticData.GameModeData as ExtraCampaignGameModeData;
			if (data == null)
				return;

			UpdateParentPosition(index);
			UpdateArrows(index);

			SingletonViewModel<ExtraCampaignViewModel>.Instance.SetCurrentRace(index, false);

			_lastSelectedRace = index;

			for (int i = 0; i < Tracks.Value.Count; i++)
			{
				Tracks.Value[i].SetSelected(index == i);
			}
		}

		private void UnselectAll()
		{
			for (int i = 0; i < Tracks.Value.Count; i++)
			{
				Tracks.Value[i].SetSelected(false);
			}
		}

		private void UpdateParentPosition(int index)
		{
			// Indices 0 to 3 keep the strip at x=40. Past N-3 (N = race count) it is pinned at
			// (N-6)*-530-360, which is -3540 for N=12. Otherwise x=(index-3)*-530; for example,
			// index 5 with 12 races gives -1060.
			if (index < 4)
			{
				DOTween.To(() => TrackParent.anchoredPosition, value => 
					TrackParent.anchoredPosition = value, new Vector2(40f, 18.3f), 
				.2f);

				return;
			}

			if (index > ExtraCampaignGameModeData.GetInstance().NumberOfRaces() - 3)
			{
				Debug.Log(index);
				DOTween.To(() => TrackParent.anchoredPosition, value =>
					TrackParent.anchoredPosition = value, new Vector2(((ExtraCampaignGameModeData.GetInstance().NumberOfRaces() - 6) * -530) - 360, 18.3f),
				.2f);
				return;
			}

			int topTracksOfScreen = (index - 3);

			int yPosition = topTracksOfScreen * -530;

			DOTween.To(() => TrackParent.anchoredPosition, value =>
					TrackParent.anchoredPosition = value, new Vector2(yPosition, 18.3f),
				.2f);
		}

		private void UpdateArrows(int index)
		{
			// The left arrow shows from index 4 and the right arrow hides past N-3, matching the
			// scroll thresholds.
			LeftArrow.Value = index > 3;
			RightArrow.Value = true;

			if (index > ExtraCampaignGameModeData.GetInstance().NumberOfRaces() - 3)
			{
				RightArrow.Value = false;
			}
		}

		public void PlayRace()
		{
			var data = ExtraCampaignGameModeData.GetInstance();
			// The submit signal is dispatched even for a locked track, before the lock check
			// returns.
			Tracks.Value[data.CurrentRaceIndex].OnSubmitSignal.Dispatch();

			if (Tracks.Value[data.CurrentRaceIndex].IsLocked)
			{
				return;
			}

			if (_alreadySelected)
			{
				return;
			}

			_alreadySelected = true;

			SingletonViewModel<ExtraCampaignViewModel>.Instance.PlayRace();
        }

		public void ReturnToModeSelection()
		{
			UIStateManager.ChangeState("CAMPAIGN_SELECTION");
		}
		private void OnAfterViewStateChange(string fromState, string toState, int layer, object context)
		{
			// Entering live trials from its loading state starts the selection at the first track.
			if (fromState == "LIVE_TRIALS_LOADING"
				&& toState == "LIVE_TRIALS")
			{
				_lastSelectedRace = 0;
			}
		}
	}
}
