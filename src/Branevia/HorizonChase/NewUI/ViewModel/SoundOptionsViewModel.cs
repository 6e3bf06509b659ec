/*
 * Shows the sound options as two dotted sliders, music and sound effects, seeded from the volumes
 * saved in the profile. Moving a slider applies the volume to the audio at once and stores it in
 * the profile. Focusing the music slider switches the audio to the sound-options snapshot, and
 * leaving it switches back.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class SoundOptionsViewModel : UI.MVVM.ViewModel
    {
        [BindProperty]
        public PropertyBinding<List<OptionsItemModelBinding>> Items;

        private float _startingMusicVolume;
        private float _startingSfxVolume;

        public void PreLoad()
        {
            // Rebuilds the items whenever the language changes, so their localized names follow.
            TextLocalization.OnLocalize += RefreshItems;
        }

        void OnEnable()
        {
            // Must run before RefreshItems, which seeds the sliders from these stored volumes.
            RetrieveProfileData();
            RefreshItems();
        }

        private void RefreshItems()
        {
            // Only the music item gets select and deselect handlers, so the snapshot changes only
            // around that slider.
            Items.Value = new List<OptionsItemModelBinding>
            {
                new OptionsItemModelBinding("music_volume", EOptionsItemType.DottedSlider, _startingMusicVolume, HandleMusicVolumeChanged, shouldLocalizeName: true, onOptionSelected: HandleMusicSelection, onOptionDeselected: HandleMusicDeselection), 
                new OptionsItemModelBinding("sound_volume", EOptionsItemType.DottedSlider, _startingSfxVolume, HandleSoundVolumeChanged, shouldLocalizeName: true),
            };
        }

        private void RetrieveProfileData()
        {
            var profile = UserProfilePersistence.Instance.UserProfile;

            _startingMusicVolume = profile.MusicVolume;
            _startingSfxVolume = profile.SFXVolume;
        }

        private void HandleMusicVolumeChanged(float value)
        {
            AudioManager.SetMusic(value);
            UserProfilePersistence.Instance.SetMusic(value);
        }

        private void HandleSoundVolumeChanged(float value)
        {
            AudioManager.SetSFX(value);
            UserProfilePersistence.Instance.SetSFX(value);
        }

        private void HandleMusicSelection()
        {
            AudioManager.Instance.SoundOptionsSnapshot.TransitionTo(0.1f);
        }

        private void HandleMusicDeselection()
        {
            // On leaving the music slider, the pause snapshot is restored during gameplay and the
            // map snapshot otherwise, each over 0.1 seconds.
            if (UIStateManager.IsStateActive("GAMEPLAY"))
            {
                AudioManager.Instance.PauseSnapshot.TransitionTo(0.1f);
            }
            else
            {
                AudioManager.Instance.MapSnapshot.TransitionTo(0.1f);
            }
        }
    }
}
