/*
 * Shows a tutorial message picked by a serialized type, and closes it on a key press once a delay
 * has passed. Enabling the object sets the static IsShowing flag, starts the delay and fills Text.
 * Update then calls Next, which disables the top UI layer and notifies the static listeners.
 */
using UnityEngine;
using System;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public partial class TutorialPopupGenericViewModel : Branevia.UI.MVVM.ViewModel
    {
        public static Action OnCloseTutorialPopup;

        public static bool IsShowing;

        public Branevia.UI.MVVM.ViewModel.PropertyBinding<string> Text;

        [SerializeField]
        private TutorialPopupType _type;

        [SerializeField]
        private float _skipDelay = 1.5f;

        private bool _canSkip;

        void OnEnable()
        {
            this._canSkip = false;
            IsShowing = true;
            // Update ignores input until this callback runs, so with the default 1.5 any key
            // pressed in the first 1.5 seconds after enabling is discarded.
            EventProxy.InvokeLater(this._skipDelay, () =>
            {
                this._canSkip = true;
            }, false);
            Text.Value = this.GetLocalization(this._type);
        }

        private void Update()
        {
            if (this._canSkip && UnityEngine.Input.anyKeyDown)
            {
                this.Next();
            }
        }

        public void Next()
        {
            // This is cleared first so that Update will not call Next again while the object is
            // still enabled.
            this._canSkip = false;
            IsShowing = false;
            UIStateManager.DisableLayer(UIStateManager.GetTopActiveLayer());
            OnCloseTutorialPopup.SafeCall();
        }

        private string GetLocalization(TutorialPopupType type)
        {
            switch (type)
            {
                case TutorialPopupType.Score:
                // Any type not listed falls through to the score text.
                default:
                    return TextLocalization.Localize("tutorialpopup_score");
                case TutorialPopupType.Trophy:
                    return LocalizationManager.InsertOrdinal("tutorialpopup_score_pro", 1);
                case TutorialPopupType.BonusRace:
                    return LocalizationManager.InsertOrdinal("tutorialpopup_bonus", 3);
            }
        }

        private enum TutorialPopupType
        {
            Score,
            Trophy,
            BonusRace
        }
    }
}
