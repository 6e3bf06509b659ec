/*
 * Fades in a text label with a per-user online restriction message once a player whose user cannot
 * use network features has tried to use them. It fades the label out when the screen is not
 * network-restricted or the platform cannot use network features. OnEnable hides the label at
 * once, Update polls the shared InputHandler every frame, and IsActive reports whether a message
 * is showing.
 */
using Branevia.HorizonChase.Input;
using Branevia.HorizonChase.Input.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [RequireComponent(typeof(Text))]
    public class OnlineRestrictionLabel : MonoBehaviour
    {
        private IInputUser _currentOnlineRestrictedUser;

        private Text _text;

        public bool IsActive { get; private set; }

        private void OnEnable()
        {
            _currentOnlineRestrictedUser = null;
            _text = GetComponent<Text>();
            // Both the colour alpha and the renderer alpha start at zero, so the label shows only
            // after SetAlpha(1) and a crossfade back to 1.
            SetAlpha(0);
            _text.CrossFadeAlpha(0, 0, true);
            IsActive = false;
        }

        private void SetAlpha(float alpha)
        {
            Color c = _text.color;
            c.a = alpha;
            _text.color = c;
        }

        private void Update()
        {
            if(!InputHandler.Instance.IsNetworkRestrictedScreen || !InputHandler.Instance.Platform.CanUseNetworkFeatures)
            {
                if(_currentOnlineRestrictedUser != null)
                {
                    IsActive = false;
                    _text.CrossFadeAlpha(0, 0.3f, true);
                    _currentOnlineRestrictedUser = null;
                }
                return;
            }

            for(int i = 0; i < InputHandler.Instance.Players.Count; i++)
            {
                PlayerInputHandler player = InputHandler.Instance.Players[i];
                // The user already shown is skipped so its fade-in is not restarted every frame.
                if (player.User == _currentOnlineRestrictedUser) continue;

                if(!player.User.CanUseNetworkFeatures && player.TriedToUseNetworkFeatures)
                {
                    IsActive = true;
                    _currentOnlineRestrictedUser = player.User;
                    _text.text = LocalizationManager.GetOnlineRestrictionText(player.User);
                    SetAlpha(1);
                    _text.CrossFadeAlpha(1, 0.3f, true);
                }
            }
        }
    }
}
