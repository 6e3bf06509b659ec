/*
 * Shared base for popup view models. Each concrete instance registers itself by its runtime type
 * in `PreLoad`. `PopulateData<T>` then finds that instance, picks the entry in its `PopupData`
 * list that matches the popup type, and stores the entry, callbacks and format arguments. The
 * stored values take effect on the next `OnEnable`, which localizes and formats the texts, sets up
 * an optional countdown, turns the screen-mapped commands on or off, and can start an automatic
 * confirm. `Confirm`, `Cancel` and `Abort` do nothing here and are meant to be overridden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class PopupBaseViewModel : Branevia.UI.MVVM.ViewModel, IPreLoad
    {
        protected Action ActionSubmit;
        protected Action ActionCancel;
        protected Action ActionAbort;
        /// <summary>
        /// Passed to `string.Format` for both the title and the body, so the same arguments fill
        /// the placeholders in both texts.
        /// </summary>
        protected object[] FormatParams;

        /// <summary>
        /// Keeps the fully formatted body text so a subclass can append a countdown to it without
        /// the number adding up across frames.
        /// </summary>
        protected string BodyTextBuffer;
        protected float TimeRemaining;
        protected PopupGenericDataEntry CurrentPopupData;

        public bool UseAutomaticTimeout;
        public float AutomaticTimeout;

        public PropertyBinding<string> Title;
        public PropertyBinding<string> BodyText;
        public PropertyBinding<string> Description;
        public PropertyBinding<bool> DescriptionEnabledBinding;
        public List<PopupGenericDataEntry> PopupData = new List<PopupGenericDataEntry>();

        /// <summary>
        /// Shared by every popup subclass, keyed by runtime type, so there is one registered
        /// instance per concrete popup class.
        /// </summary>
        private static readonly Dictionary<Type, PopupBaseViewModel> _instanceDictionary = new Dictionary<Type, PopupBaseViewModel>();
        
        protected virtual void OnEnable()
        {
            // Enabling the popup before any `PopulateData` call leaves every binding untouched.
            if (CurrentPopupData == null)
            {
                return;
            }

            if (CurrentPopupData.ShowCountdown)
            {
                // `TimeRemaining` is only reset when a countdown is shown; otherwise it keeps its
                // earlier value.
                TimeRemaining = CurrentPopupData.CountdownSeconds;
            }

            // The title is always localized. The body can skip localization, in which case
            // `TextLocalizationKey` is shown as literal text.
            Title.Value = TextLocalization.Localize(CurrentPopupData.TitleLocalizationKey);
            if (!CurrentPopupData.SkipTextLocalization)
            {
                BodyText.Value = TextLocalization.Localize(CurrentPopupData.TextLocalizationKey);
            }
            else
            {
                BodyText.Value = CurrentPopupData.TextLocalizationKey;
            }

            // The description is hidden by default and shown only when its key is non-empty.
            DescriptionEnabledBinding.Value = false;
            if (!string.IsNullOrEmpty(CurrentPopupData.DescriptionLocalizationKey))
            {
                Description.Value = TextLocalization.Localize(CurrentPopupData.DescriptionLocalizationKey);
                DescriptionEnabledBinding.Value = true;
            }



            // Formatting runs after localization, so the placeholders must be in the localized
            // strings.
            if (FormatParams != null)
            {
                Title.Value = string.Format(Title.Value, FormatParams);
                BodyText.Value = string.Format(BodyText.Value, FormatParams);
            }
            BodyTextBuffer = BodyText.Value;

            // `Confirm` enables only "confirm", `ConfirmCancel` enables both "confirm" and
            // "cancel", and `Quit` and `Back` each enable their own command. Any other value turns
            // all four off.
            bool confirm = CurrentPopupData.Commands == EPopupCommands.Confirm || CurrentPopupData.Commands == EPopupCommands.ConfirmCancel;
            bool cancel = CurrentPopupData.Commands == EPopupCommands.ConfirmCancel;
            bool quit = CurrentPopupData.Commands == EPopupCommands.Quit;
            bool back = CurrentPopupData.Commands == EPopupCommands.Back;

            ScreenMappedActionsManager.ToggleCommand("confirm", confirm);
            ScreenMappedActionsManager.ToggleCommand("cancel", cancel);
            ScreenMappedActionsManager.ToggleCommand("quit_from_popup", quit);
            ScreenMappedActionsManager.ToggleCommand("back", back);

            if (UseAutomaticTimeout)
            {
                // A new coroutine starts on every enable, so showing the popup again starts a new
                // timeout.
                StartCoroutine(Timeout());
            }
        }

        IEnumerator Timeout()
        {
            // `WaitForSeconds` counts scaled game time, so a timeScale of zero holds the automatic
            // confirm back.
            yield return new WaitForSeconds(AutomaticTimeout);
            Confirm();
        }

        public static void PopulateData<T>(
            EPopupType popupType,
            Action onConfirm = null,
            Action onCancel = null,
            Action onAbort = null,
            object[] formatParams = null) where T : PopupBaseViewModel
        {
            // The popup class must have run `PreLoad` first; otherwise the dictionary indexer
            // throws `KeyNotFoundException`.
            var viewModelType = typeof(T);

            PopupGenericDataEntry popupData = _instanceDictionary[viewModelType].PopupData
                .FirstOrDefault(data => data.Type == popupType);

            // When no entry matches, the error is logged and the earlier data and callbacks stay
            // in place.
            if (popupData == null)
            {
                Debug.LogError("[PopupGenericViewModel::ShowPopup] No popup data found for " + popupType);
                return;
            }


            _instanceDictionary[viewModelType].CurrentPopupData = popupData;
            // Each call overwrites all three callbacks, so omitted ones become null instead of
            // keeping their earlier values.
            _instanceDictionary[viewModelType].ActionSubmit = onConfirm;
            _instanceDictionary[viewModelType].ActionCancel = onCancel;
            _instanceDictionary[viewModelType].ActionAbort = onAbort;
            _instanceDictionary[viewModelType].FormatParams = formatParams;
        }

        public void PreLoad()
        {
            // Registering under `GetType()` puts a subclass under its own type, which is the `T`
            // that `PopulateData<T>` looks up.
            _instanceDictionary[GetType()] = this;
        }

        public virtual void Confirm()
        {

        }

        public virtual void Cancel()
        {

        }

        public virtual void Abort()
        {

        }

        [Serializable]
        public class PopupGenericDataEntry
        {
            public EPopupType Type;
            public string TitleLocalizationKey;
            public string TextLocalizationKey;
            public bool SkipTextLocalization;
            public string DescriptionLocalizationKey;
            public EPopupCommands Commands;
            public bool ShowCountdown;
            public float CountdownSeconds;
        }
    }
}
