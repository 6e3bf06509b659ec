using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.NewUI.ScreenMappedActions;
using Branevia.UI.MVVM;
using InControl;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Ending cutscene. The skip prompt appears only after _delaySkip seconds and a Submit press.
    /// </summary>
    public class EndingCutsceneViewModel : Branevia.UI.MVVM.ViewModel
    {
        #region fields

        [SerializeField]
        private float _delaySkip;

        private bool _canSkip;

        private bool _shownSkip;

        private bool _skipped;

        #endregion

        #region mono

        /// <summary>
        /// The flags are reset on every enable, so each time the cutscene is shown the skip delay
        /// starts again.
        /// </summary>
        private void OnEnable()
        {
            _canSkip = false;
            _shownSkip = false;
            _skipped = false;
            Branevia.Util.EventProxy.InvokeLater(_delaySkip, () => { _canSkip = true; }, false);
        }

        private void Update()
        {
            // The first Submit after the delay only shows the skip command; the skip itself goes
            // through Skip.
            if (_canSkip && !_shownSkip && InputHandler.Instance.FocusedPlayer.MenuActions.Submit)
            {
                _shownSkip = true;
                ScreenMappedActionsManager.ToggleCommand("skip",true);
            }
        }
        
        #endregion


        #region actions

        public void Skip()
        {
            // Guards against SkipToEnd being called more than once.
            if (_skipped)
            {
                return;
            }
            _skipped = true;
            ScreenMappedActionsManager.ToggleCommand("skip", false);
            MultiRaceEndingManager.Instance.SkipToEnd();    
        }

        #endregion
    }
}
