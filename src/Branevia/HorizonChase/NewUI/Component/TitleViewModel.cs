/*
 * Drives the title screen. Enabling it resets the day look and initializes localization and the
 * demo manager; half a second later it applies the system language and the press-any-button text.
 * Each frame it recomputes the AllScenesLoaded gate and exits the game on Escape or Action2. In
 * LateUpdate, once that gate is open and no higher layer is active, the first user to press a key
 * becomes the save-data user and the UI advances once. Night mode swaps TitleItems materials and
 * hides TurnOffWhenNigh objects, and DisableAllNightModeInteractions switches all of it off.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.Player.Persistence;
using UnityEngine;
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.Data;
using Branevia.UI.MVVM;
using InControl;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.Component
{
    [System.Serializable]
    public class TitleItem {
        public GameObject Target;
        public Material Original;
        public Material Night;
        /// <summary>
        /// Uses the Night material when toggle is true and Original otherwise; Target needs a
        /// Renderer component.
        /// </summary>
        public void ToggleNight(bool toggle) {
            Target.GetComponent<Renderer>().material = toggle == true ? Night : Original;
        }
    }
    public class TitleViewModel : Branevia.UI.MVVM.ViewModel
    {
        public PropertyBinding<bool> AllScenesLoaded;
        public PropertyBinding<string> PressAnyButtonText;
        private bool _alreadySentToNextState;

        [Header("Nigh Mode")]
        public bool DisableAllNightModeInteractions;
        public bool isNight;
        public List<TitleItem> TitleItems = new List<TitleItem>();
        public List<GameObject> TurnOffWhenNigh = new List<GameObject>();
        
        private void OnEnable()
        {
            ForceDay();
            // Reset on each enable so that every enable allows exactly one move to the next state.
            _alreadySentToNextState = false;
            
            TextLocalization.Init();
            DemoRetailManager.Init();
            EventProxy.InvokeLater(0.5f, () =>
            {
                TextLocalization.SelectLanguage(UserProfilePersistence.GetSystemLanguageAsGameLanguage());
                PressAnyButtonText.Value = LocalizationManager.GetPressAnyButtonString();
            });
        }

        private void Update()
        {
            // Stays false until the main scenes are loaded, no profile load is pending for any
            // user, car colour data exists and input is not blocked. LateUpdate uses it as its
            // last gate.
            AllScenesLoaded.Value = StaticData.HasLoadedMainScenes && !PlatformSaveDataPersistenceProvider.PendingProfileLoadForAnyUser && CarColorDataList.Instance != null && !InputHandler.IsInputBlocked;
            if (!InputHandler.IsInputBlocked)
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) || InputManager.ActiveDevice.Action2.WasPressed)
                {
                    UIStateManager.ExitGame();
                }
            }
        }

        public void ForceDay() {
            if (DisableAllNightModeInteractions) return;
            Debug.Log("[TitleViewModel] Force Day");
            ToggleNight(false);
        }
        public void ForceNight() {
            if (DisableAllNightModeInteractions) return;
            Debug.Log("[TitleViewModel] Force Night");
            ToggleNight(true);
        }
        void ToggleNight(bool toggle) {
            if (DisableAllNightModeInteractions) return;
            foreach (TitleItem item in TitleItems) {
                item.ToggleNight(toggle);
            }
            foreach (GameObject go in TurnOffWhenNigh) {
                go.SetActive(!toggle);
            }
        }
        void CycleTimeOfDay() {
            if (DisableAllNightModeInteractions) return;
            // Flips isNight and applies it, so repeated calls alternate between night and day.
            isNight = !isNight;
            ToggleNight(isNight);
        }

        void LateUpdate()
        {
            if (InputHandler.IsInputBlocked)
            {
                return;
            }
            
            if (InputHandler.Instance == null)
            {
                return;
            }
            
            // An active layer above 0 means something sits over the title view, so key presses are
            // left to it.
            if (UIStateManager.GetTopActiveLayer() > 0)
            {
                return;
            }
            
            if (!AllScenesLoaded.Value)
            {
                return;
            }
            
            var user = InputHandler.Instance.GetUserFromAnyKeyDown();
            if (user != null)
            {
                // Stops a second advance if keys keep arriving before this object is disabled.
                if (_alreadySentToNextState)
                {
                    return;
                }

                _alreadySentToNextState = true;
                // The pressing user is set as the save-data user before the state change, and
                // post-processing is refreshed after it.
                InputHandler.Instance.SetSaveDataUser(user);
                UIStateManager.ShowNext();
                CameraPostProcessController.RefreshConfigurations();
            }
        }
    }
}
