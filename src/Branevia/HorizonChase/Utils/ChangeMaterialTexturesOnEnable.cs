/*
 * Whenever enabled, in the editor as well as in play, writes each listed texture into the named
 * texture property of the target renderer's shared material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase.Utils
{
    [ExecuteInEditMode]
    public class ChangeMaterialTexturesOnEnable : MonoBehaviour
    {
        public Renderer TargetRenderer;
        public List<TextureSwapEntry> TextureSwaps = new List<TextureSwapEntry>();

        private void OnEnable()
        {
            // sharedMaterial is the material asset itself, so the change reaches every renderer
            // using it and persists in the asset when done in the editor.
            var currentMaterial = TargetRenderer.sharedMaterial;
            foreach (var swap in TextureSwaps)
            {
                currentMaterial.SetTexture(swap.TextureName, swap.Texture);
            }
        }

        [System.Serializable]
        public class TextureSwapEntry
        {
            public string TextureName;
            public Texture2D Texture;
        }
    }
}
