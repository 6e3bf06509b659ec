/*
 * Watches directional input on the mode selection screen. When the keys pressed so far exactly
 * match one of six configured sequences, it unlocks a group of content in the user profile, saves
 * it and plays a sound. Update turns D-pad, left stick, arrow and WASD presses into four arrow
 * KeyCodes and appends each one through AddNewKey. AddNewKey compares the running sequence with
 * every combo and hands a match to DoUnlock. The running sequence is cleared on a match and
 * whenever the UI view state changes.
 */
using System.Collections;
using System.Collections.Generic;
using Branevia;
using Branevia.HorizonChase;
using Branevia.Sound;
using Branevia.HorizonChase.NewUI;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using com.branevia.retroracers.model.item.game.extras;
using InControl;
using UnityEngine;
using Branevia.Pattern.Singleton;

public class CheatsController : MonoBehaviour {
    /// <summary>
    /// Built in Awake from the six public combo lists; DoUnlock later compares entries by reference
    /// against those same fields.
    /// </summary>
    private List<List<KeyCode>> UnlockComboList;

    private void Awake() {
        // This order sets priority: if two combos hold the same keys, the earlier one wins because
        // AddNewKey stops at the first match.
        UnlockComboList = new List<List<KeyCode>> {
            UnlockAllCarsCombo,
            UnlockAllGameModesCombo,
            UnlockAllExtrasCombo,
            UnlockAllWorldTourCombo,
            UnlockAllUpgradesCombo,
            UnlockEverythingCombo
        };
    }

    void Start() {
        Branevia.UI.Base.UIManager.Instance.OnAfterViewStateChange += InstanceOnAfterViewStateChange;
    }

    void InstanceOnAfterViewStateChange(string arg1, string arg2, int arg3, object arg4) {
        // A view change discards keys typed so far, so a combo must be entered within one visit to
        // a screen.
        CurrentCombo.Clear();
    }

    private void AddNewKey(KeyCode key) {
        CurrentCombo.Add(key);

        foreach (var Combo in UnlockComboList) {
            // A combo is compared only when its length equals the sequence's, so Up, Up, Down is
            // checked on the third press. A wrong key stays in the sequence, so nothing matches
            // until a view change clears it. An empty combo never matches, because the sequence
            // holds at least one key here.
            if (Combo.Count == CurrentCombo.Count) {
                bool Different = false;

                for (int i = 0; i < Combo.Count; i++) {
                    if (Combo[i] != CurrentCombo[i]) {
                        Different = true;
                        break;
                    }
                }

                if (Different)
                    continue;

                // The sequence is cleared before unlocking, so the next key starts a new attempt.
                ResetCurrentCombo();
                DoUnlock(Combo);
                break;
            }
        }
    }

    /// <summary>
    /// Reference equality picks the action, so two combo fields holding identical keys still map to
    /// their own unlock, and a list not stored in one of the six fields does nothing.
    /// </summary>
    private void DoUnlock(List<KeyCode> Combo) {
        if (Combo == UnlockAllCarsCombo) {
            UnlockAllVehicles();
        } else if (Combo == UnlockAllGameModesCombo) {
            UnlockAllGameModes();
        } else if (Combo == UnlockAllExtrasCombo) {
            UnlockAllExtras();
        } else if (Combo == UnlockAllWorldTourCombo) {
            UnlockEntireWorldTour();
        } else if (Combo == UnlockAllUpgradesCombo) {
            UnlockAllUpgrades();
        } else if (Combo == UnlockEverythingCombo) {
            UnlockEverything();
        }
    }

    private void ShowUnlockPopup(string localizedText) {
    }

    private IEnumerator InternalShowUnlockPopup(string localizedText) {
        DisableInputStateBased.Instance.ForceBlockInput();

        bool done = false;

        UIStateManager.ShowUnlockPopupSpecial(EPopupType.CheatEnabled, () => {
			Debug.Log("HEEEEEYYYY");
            SingletonViewModel<ModeSelectionViewModel>.Instance.RefreshModesButtonStatus();
            done = true;
        }, localizedText);

        UIStateManager.ChangeState("UNLOCK_POPUP_SPECIAL");

        DisableInputStateBased.Instance.ForceUnlockInput();

        yield return new WaitUntil(() => done);

        UIStateManager.DisableLayer(1);
    }


    /// <summary>
    /// playAudio lets UnlockEverything run each step silently and play its own single sound at the
    /// end.
    /// </summary>
    private void UnlockAllVehicles(bool playAudio = true) {
        PlayerItemValidator.GiveAllCarsExceptDlcOnes();
        UserProfilePersistence.Instance.CommitProfile();
        if (playAudio) {
            DoctorAudio.Play2D("sfx_ui_cheatcodes_2_allcars");
        }
        Debug.Log("Do Cheat -  Unlock All Vehicles");
    }

    private void UnlockAllGameModes(bool playAudio = true) {
        PlayerItemValidator.GiveAllModes();
        UserProfilePersistence.Instance.CommitProfile();
        if (playAudio) {
            DoctorAudio.Play2D("sfx_ui_cheatcodes_1_allmodes");
        }
        Debug.Log("Do Cheat -  Unlock All Game Modes");
        SingletonViewModel<ModeSelectionViewModel>.Instance.RefreshModesButtonStatus();
    }

    private void UnlockAllExtras(bool playAudio = true) {
        PlayerItemValidator.GiveExtra(ExtraUnlockable.MirrorMode);
        PlayerItemValidator.GiveExtra(ExtraUnlockable.RetroMode);
        // Every extra in the profile is marked as having its unlock notification and unlock
        // animation seen before the profile is saved.
        foreach (var extra in UserProfilePersistence.Instance.UserProfile.ExtraUnlockables) {
            extra.SetUnlockNotificationAsSeen();
            extra.SetUnlockAnimationAsSeen();
        }
        UserProfilePersistence.Instance.CommitProfile();
        if (playAudio) {
            DoctorAudio.Play2D("sfx_ui_cheatcodes_3_extras");
        }
        Debug.Log("Do Cheat -  Unlock All Extras");
        string localizedText = TextLocalization.Localize("cheat_enabled_all_extras");
    }

    private void UnlockEntireWorldTour(bool playAudio = true) {
        PlayerItemValidator.GiveAllCups(true);
        UserProfilePersistence.Instance.CommitProfile();
        SingletonViewModel<ModeSelectionViewModel>.Instance.RefreshModesButtonStatus();
        if (playAudio) {
            DoctorAudio.Play2D("sfx_ui_cheatcodes_5_alltracks");
        }
        Debug.Log("Do Cheat -  Unlock All World Tour Tracks");
    }

    private void UnlockAllUpgrades(bool playAudio = true) {
        PlayerItemValidator.GiveAllUpgrades();
        UserProfilePersistence.Instance.CommitProfile();
        if (playAudio) {
            DoctorAudio.Play2D("sfx_ui_cheatcodes_4_allupgrades");
        }
        Debug.Log("Do Cheat -  Unlock All Upgrades");
    }

    /// <summary>
    /// Each step already saves the profile; the mode refresh and the save here run once more after
    /// all five steps.
    /// </summary>
    private void UnlockEverything() {
        UnlockAllVehicles(false);
        UnlockAllGameModes(false);
        UnlockAllExtras(false);
        UnlockEntireWorldTour(false);
        UnlockAllUpgrades(false);

        SingletonViewModel<ModeSelectionViewModel>.Instance
            .RefreshModesButtonStatus();
        UserProfilePersistence.Instance.CommitProfile();
        DoctorAudio.Play2D("sfx_ui_cheatcodes_6_unlockall");
        Debug.Log("Do Cheat -  Unlock Everything");
    }

    private void GiveAllSkins() {
        foreach (var skin in SingletonResourceScriptableObject<UnlockableSkinsData>.Instance.UnlockableSkins) {
            UserProfilePersistence.Instance.UserProfile.CloudData.UnlockedSkins.Add(skin);
        }
        UserProfilePersistence.Instance.CommitProfile();
    }

    private void ResetCurrentCombo() {
        CurrentCombo.Clear();
    }

    public List<KeyCode> CurrentCombo = new List<KeyCode>();

    /// <summary>
    /// These are public lists, so Unity serializes them and they can be edited in the Inspector;
    /// each one starts empty in code, so its keys come from the serialized data.
    /// </summary>
    public List<KeyCode> UnlockAllCarsCombo = new List<KeyCode>();

    public List<KeyCode> UnlockAllGameModesCombo = new List<KeyCode>();

    public List<KeyCode> UnlockAllExtrasCombo = new List<KeyCode>();

    public List<KeyCode> UnlockAllWorldTourCombo = new List<KeyCode>();

    public List<KeyCode> UnlockAllUpgradesCombo = new List<KeyCode>();

    public List<KeyCode> UnlockEverythingCombo = new List<KeyCode>();

    void Update() {
        // Input is read only while MODE_SELECTION is the top active state, so presses on other
        // screens are not recorded.
        if (UIStateManager.GetTopActiveState() != "MODE_SELECTION") {
            return;
        }

        InputDevice inputDevice = InputManager.ActiveDevice;
        // Each direction accepts four sources, yet any mix of them pressed in one frame adds a
        // single key. Different directions pressed in the same frame are appended in left, right,
        // up, down order.
        if (inputDevice.DPadLeft.WasPressed || inputDevice.LeftStickLeft.WasPressed || Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) {
            SwitchLog.Log("Special Key: " + KeyCode.LeftArrow);
            AddNewKey(KeyCode.LeftArrow);
        }
        if (inputDevice.DPadRight.WasPressed || inputDevice.LeftStickRight.WasPressed || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) {
            SwitchLog.Log("Special Key: " + KeyCode.RightArrow);
            AddNewKey(KeyCode.RightArrow);
        }
        if (inputDevice.DPadUp.WasPressed || inputDevice.LeftStickUp.WasPressed || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) {
            SwitchLog.Log("Special Key: " + KeyCode.UpArrow);
            AddNewKey(KeyCode.UpArrow);
        }
        if (inputDevice.DPadDown.WasPressed || inputDevice.LeftStickDown.WasPressed || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) {
            SwitchLog.Log("Special Key: " + KeyCode.DownArrow);
            AddNewKey(KeyCode.DownArrow);
        }
    }
}
