/*
 * Pushes a bound Sprite or Texture to whichever of Image, RawImage, UISetMesh and MeshRenderer sit
 * on the same object, handling each independently. A Texture2D is wrapped in a new Sprite for the
 * Image, and DefaultTexture stands in when the value holds no Texture2D. A null result can disable
 * the Image or RawImage until a later value turns it back on.
 */
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Graphic
{
    [BindingTypes(typeof(Sprite), typeof(Texture))]
    public class ImageBinding : Binding
    {
        protected UnityEngine.UI.Image _image;
        protected UnityEngine.UI.RawImage _rawImage;
        protected UISetMesh _uiSetMesh;
        protected UnityEngine.MeshRenderer _meshRenderer;

        public bool SetNativeSizeAfterBinding;

        /// <summary>
        /// Should the image be disabled in case the bound value is null?
        /// </summary>
        public bool DisableImageWhenNull;

        public Texture2D DefaultTexture;

        /// <summary>
        /// Once set it stays set, so every later value re-enables the Image and every non-null
        /// texture re-enables the RawImage.
        /// </summary>
        private bool _disabledBecauseValueWasNull;

        protected override void Awake()
        {
            _image = GetComponent<UnityEngine.UI.Image>();
            _rawImage = GetComponent<UnityEngine.UI.RawImage>();
            _uiSetMesh = GetComponent<UISetMesh>();
            _meshRenderer = GetComponent<UnityEngine.MeshRenderer>();
            base.Awake();
        }

        protected override void SetValue(object val)
        {
            var sprite = val as Sprite;
            // A texture that is not a Texture2D, such as a RenderTexture, falls back to
            // DefaultTexture here; only the MeshRenderer path uses such a value directly.
            var texture = val as Texture2D ?? DefaultTexture;

            if (_image != null)
            {
                if (_disabledBecauseValueWasNull)
                {
                    _image.enabled = true;
                }
                if (sprite != null)
                {
                    _image.overrideSprite = sprite;
                }
                // Note: We can't use texture.name as sprite name because Sprite.name (well, its native object) is read-only
                else if (texture != null)
                {
                    // Covers the whole texture with a centered pivot: a 256x128 texture gives the
                    // rect (0, 0, 256, 128) and pivot (0.5, 0.5). A new Sprite is created for
                    // every such value.
                    _image.overrideSprite = Sprite.Create(texture, Rect.MinMaxRect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    _image.overrideSprite = null;
                    if (DisableImageWhenNull)
                    {
                        _disabledBecauseValueWasNull = true;
                        _image.enabled = false;
                    }
                }
                if (SetNativeSizeAfterBinding)
                {
                    _image.SetNativeSize();
                }
            }

            if (_rawImage != null)
            {
                // With no texture and DisableImageWhenNull off, the RawImage keeps showing its
                // previous texture.
                if (texture == null)
                {
                    if (DisableImageWhenNull)
                    {
                        _disabledBecauseValueWasNull = true;
                        _rawImage.enabled = false;
                    }
                }
                else
                {
                    _rawImage.texture = texture;

                    if (_disabledBecauseValueWasNull)
                    {
                        _rawImage.enabled = true;
                    }
                }
                if (SetNativeSizeAfterBinding && texture != null)
                {
                    _rawImage.SetNativeSize();
                }
            }

            if (_uiSetMesh != null)
            {
                // Gets the same fallback as the Image, so this can be DefaultTexture or null.
                _uiSetMesh.m_Texture = texture;
            }

            if (_meshRenderer != null)
            {
                // Reading material makes a per-renderer copy; a Sprite value passes on its
                // texture.
                _meshRenderer.material.mainTexture = sprite != null ? sprite.texture : val as Texture;
            }
        }
    }
}
