/*
 * Runs the options menu. On enable it decides whether to hide the extras tab and binds the left
 * and right bumpers as category switch buttons. Hide first backs out of the controls player-input
 * view if it is open. Otherwise it closes layer 1, picks an audio snapshot and saves the profile.
 * ShowCredits opens the credits and arranges for the options menu to reopen when they end.
 */
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.player.extras;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class OptionsMenuViewModel : Branevia.UI.MVVM.SingletonViewModel<OptionsMenuViewModel>
	{
		#region Bindings

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<Branevia.HorizonChase.Input.Model.InputButton> CategoryLeftButton;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<Branevia.HorizonChase.Input.Model.InputButton> CategoryRightButton;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<bool> HideGraphicsOptions;

		public NavigableStateToggleGroup NavigableStateToggle;

		public Branevia.UI.MVVM.ViewModel.PropertyBinding<bool> HideExtrasOptions;

		#endregion

		void OnEnable()
		{
			// Each extra counts only when its player item exists and its unlock animation has been
			// seen; a null item counts as not unlocked.
			var mirrorModeUnlocked = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.MirrorMode);
			bool mirrorModeSeen = mirrorModeUnlocked != null;
			if (mirrorModeSeen)
			{
				mirrorModeSeen = mirrorModeUnlocked.HasSeenUnlockAnimation();
			}

			var retroModeUnlocked = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.RetroMode);
			bool retroModeSeen = retroModeUnlocked != null;
			if (retroModeSeen)
			{
				retroModeSeen = retroModeUnlocked.HasSeenUnlockAnimation();
			}

			var makeoverModeUnlocked = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.TitleScreenMakeover);
			bool makeoverModeSeen = makeoverModeUnlocked != null;
			if (makeoverModeSeen)
			{
				makeoverModeSeen = makeoverModeUnlocked.HasSeenUnlockAnimation();
			}

			bool hasUnlockedOrSeenAlternateContent = mirrorModeSeen || retroModeSeen || makeoverModeSeen;
			// The tab is hidden when none of the three extras has been seen, or during a race.
			// Example: mirror mode seen but in a race gives hidden.
			HideExtrasOptions.Value = !hasUnlockedOrSeenAlternateContent || Branevia.HorizonChase.Data.StaticData.IsInRace;
			
			CategoryLeftButton.Value = new Branevia.HorizonChase.Input.Model.InputButton() {Button = InControl.InputControlType.LeftBumper};
			CategoryRightButton.Value = new Branevia.HorizonChase.Input.Model.InputButton() {Button = InControl.InputControlType.RightBumper};
		}

		public void Hide()
		{
			// While player inputs are shown, the first Hide only deselects the user; a later Hide
			// closes the menu.
			if (Branevia.UI.MVVM.SingletonViewModel<ControlsOptionsViewModel>.Instance.IsShowingPlayerInputs)
			{
				Branevia.UI.MVVM.SingletonViewModel<ControlsOptionsViewModel>.Instance.DeselectUser();
				return;
			}
			
			UIStateManager.DisableLayer(1);
			
			if (AudioManager.Instance != null)
			{
				// The pause snapshot is used while the GAMEPLAY state is active, otherwise the map
				// snapshot, each with a 0.1 second transition.
				if (UIStateManager.IsStateActive("GAMEPLAY"))
				{
					AudioManager.Instance.PauseSnapshot.TransitionTo(0.1f);
				}
				else
				{
					AudioManager.Instance.MapSnapshot.TransitionTo(0.1f);
				}
			}

			UserProfilePersistence.Instance.CommitProfile();
		}

		public void Select()
		{
			var button = GetComponentInChildren<Component.ButtonStartsSelected>();
			if (button != null)
			{
				Utilities.SelectionHelper.Select(button.gameObject);
			}
		}

		/// <summary>
		/// The handler unsubscribes itself first, so each ShowCredits call reopens the options menu
		/// once.
		/// </summary>
		private void OnEndedCredits()
		{
			ViewModel.CreditsViewModel.OnEndedCredits -= OnEndedCredits;
			
			UIStateManager.ShowOptions();
		}
		
		public void ShowCredits()
		{
			// Clears the UI selection before the credits menu opens.
			Utilities.SelectionHelper.Select(null);
			
			ViewModel.CreditsViewModel.OnEndedCredits += OnEndedCredits;

			UIStateManager.ShowCreditsMenu();
		}
	}
}
