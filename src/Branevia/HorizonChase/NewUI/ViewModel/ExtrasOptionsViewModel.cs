/*
 * Builds on/off option rows for the unlockable extras that the player has seen unlock, and writes
 * each choice back to the player item before saving the profile. On enable, RetrieveProfileData
 * checks the mirror, retro and title screen makeover extras in turn and publishes the collected
 * rows through Items. Each row's handler looks the player item up again, sets IsEnabled from the
 * chosen index and saves the user profile. The retro handler also refreshes camera
 * post-processing.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.extras;
using com.branevia.retroracers.model.item.player.extras;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class ExtrasOptionsViewModel : global::Branevia.UI.MVVM.ViewModel 
	{
		public PropertyBinding<List<OptionsItemModelBinding>> Items = new PropertyBinding<List<OptionsItemModelBinding>>();

		void OnEnable()
		{
			RetrieveProfileData();
		}

		private void RetrieveProfileData()
		{
			var profileData = new List<OptionsItemModelBinding>();
			
			var mirrorPlayerExtra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.MirrorMode);
			// An extra gets a row only if its player item exists and its unlock animation was
			// seen, so unseen extras stay hidden from the menu.
			if (mirrorPlayerExtra != null && mirrorPlayerExtra.HasSeenUnlockAnimation())
			{
				var mirror = GameItemContainer.Instance.GetGameItem<ExtraUnlockable>(ExtraUnlockable.MirrorMode);
				// The display name comes from the game item and the current state from the player
				// item. Index 0 is "on" and 1 is "off", so an enabled extra starts at 0, and the
				// handlers map back with index == 0.
				profileData.Add(new OptionsItemModelBinding(mirror.ItemName, EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, mirrorPlayerExtra.IsEnabled ? 0 : 1, HandleMirrorModeSelected, true, true));
			}

			var retroPlayerExtra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.RetroMode);
			if (retroPlayerExtra != null && retroPlayerExtra.HasSeenUnlockAnimation())
			{
				var retro = GameItemContainer.Instance.GetGameItem<ExtraUnlockable>(ExtraUnlockable.RetroMode);
				profileData.Add(new OptionsItemModelBinding(retro.ItemName, EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, retroPlayerExtra.IsEnabled ? 0 : 1, HandleRetroModeSelected, true, true));
			}

			var titleMakeOverExtra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.TitleScreenMakeover);
			if (titleMakeOverExtra != null && titleMakeOverExtra.HasSeenUnlockAnimation())
			{
				var retro = GameItemContainer.Instance.GetGameItem<ExtraUnlockable>(ExtraUnlockable.TitleScreenMakeover);
				profileData.Add(new OptionsItemModelBinding(retro.ItemName, EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, titleMakeOverExtra.IsEnabled ? 0 : 1, HandleTitleMakeOverModeSelected, true, true));
			}
			
			// The list is assigned once, after all checks, so it is empty when no extra qualifies.
			Items.Value = profileData;
		}
		

		private void HandleTitleMakeOverModeSelected(int index)
		{
			var extra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.TitleScreenMakeover);
			if (extra != null)
			{
				extra.IsEnabled = index == 0;
			}

			// The profile is saved even when the extra lookup returned null and nothing changed.
			UserProfilePersistence.Instance.Save(UserProfilePersistence.Instance.UserProfile);
		}
		
		private void HandleRetroModeSelected(int index)
		{
			var extra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.RetroMode);
			if (extra != null)
			{
				extra.IsEnabled = index == 0;
			}
			UserProfilePersistence.Instance.Save(UserProfilePersistence.Instance.UserProfile);
			// Runs after the flag change so the post-processing setup reflects the new retro mode
			// state.
			CameraPostProcessController.RefreshConfigurations();
		}
		
		private void HandleMirrorModeSelected(int index)
		{
			var extra = PlayerItemContainer.Instance.GetPlayerItem<PlayerExtraUnlockable>(ExtraUnlockable.MirrorMode);
			if (extra != null)
			{
				extra.IsEnabled = index == 0;
			}
			UserProfilePersistence.Instance.Save(UserProfilePersistence.Instance.UserProfile);
		}

		private int FindIndex(bool value)
		{
			// Maps true to 0 and false to 1, matching the "on", "off" option order.
			return System.Convert.ToInt16(!value);
		}
	}
}
