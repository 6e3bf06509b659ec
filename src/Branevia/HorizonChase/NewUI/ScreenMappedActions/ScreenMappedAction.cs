/*
 * A command binding that the screen-mapped actions manager finds by its key display command id. It
 * registers itself while enabled and only invokes its command when its nearest
 * ScreenMappedActionsRoot targets the player asking.
 */
using Branevia.HorizonChase.Input.Model;
using Branevia.HorizonChase.Model.UI;
using Branevia.HorizonChase.NewUI.Binding;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public class ScreenMappedAction : CommandBinding
    {
        /// <summary>
        /// Looked up again on every access; with no root above it, the action matches no player.
        /// </summary>
        private ScreenMappedActionsRoot _root => GetComponentInParent<ScreenMappedActionsRoot>();

        [KeyDisplayCommandAttribute]
        public string KeyDisplayCommand;

        public bool HasTargetMethodForPlayer(ETargetPlayer player)
        {
            return HasTargetMethod && _root != null && _root.TargetPlayer == player;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Registered under KeyDisplayCommand's current value, so that id must stay the same
            // until OnDisable removes it from the same list.
            ScreenMappedActionsManager.RegisterAction(this);
        }

        void OnDisable()
        {
            ScreenMappedActionsManager.UnregisterAction(this);
        }

        public void ExecuteAction(ETargetPlayer player)
        {
            if (!HasTargetMethodForPlayer(player))
                return;

            Invoke();
        }
    }
}
