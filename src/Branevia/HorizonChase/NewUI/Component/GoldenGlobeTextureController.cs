/*
 * Swaps the main texture of each target material between a normal set and an alternative set,
 * depending on whether the TitleScreenMakeover extra is enabled in the user profile. The swap runs
 * after the UI leaves the TITLE state or any state whose name starts with OPTIONS. The listener is
 * attached in PreLoad, not in a Unity message.
 */
using System;
using Branevia.UI.Base;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class GoldenGlobeTextureController : MonoBehaviour, IPreLoad
    {
        public Material[] Targets;
        /// <summary>
        /// Both texture arrays are parallel to Targets by index and must be at least as long as
        /// Targets, or indexing throws.
        /// </summary>
        public Texture2D[] isNormal;
        public Texture2D[] isGoldenGlobe;

        public void PreLoad()
        {
            UIManager.Instance.OnAfterViewStateChange += OnAfterViewStateChange;
        }

        private void OnAfterViewStateChange(string from, string to, int layer, object context)
        {
            // The state being left is checked, not the one being entered.
            if (from.StartsWith("OPTIONS") || from == "TITLE")
            {
                RefreshConfigurations();
            }
        }

        void RefreshConfigurations()
        {
            var isExtra = UserProfilePersistence.Instance.IsExtraUnlockableEnabled(com.branevia.retroracers.model.item.game.extras.ExtraUnlockable.TitleScreenMakeover);

            for (int index = 0; index < Targets.Length; index++)
            {
                // Materials are edited directly, so every renderer that shares a material picks up
                // the new texture.
                Targets[index].mainTexture = isExtra ? isGoldenGlobe[index] : isNormal[index];
            }
        }
    }
}
