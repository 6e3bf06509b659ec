/*
 * Writes a string into whichever of a Text and an InputField sit on this object, after optional
 * case conversion, and then makes any ContentSizeFitter there resize to it. The three components
 * are looked up once in Awake, so components added later are not picked up; subclasses derive the
 * string and pass it to SetText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.UI.MVVM.Bindings.Text
{
    /// <summary>
    /// Represents any kind of generic text binding that connects text objects with
    /// a property in a ViewModel.
    /// </summary>
    public abstract class BaseTextBinding : Binding
    {

        [SerializeField]
        private ETextCase _textCase = ETextCase.Keep;

        private UnityEngine.UI.Text _text;


        private InputField _inputField;


        private ContentSizeFitter _sizeFitter;


        public enum ETextCase
        {
            Keep,
            ToLowerCase,
            ToUpperCase
        }

        protected override void Awake()
        {
            _text = GetComponent<UnityEngine.UI.Text>();

            _inputField = GetComponent<InputField>();

            _sizeFitter = GetComponent<ContentSizeFitter>();

            base.Awake();
        }

        protected void SetText( string text )
        {
            var finalText = text;
            // Keep leaves the text as given; the invariant conversions give the same result on
            // every device locale.
            switch ( _textCase )
            {
                case ETextCase.ToLowerCase:
                    finalText = text.ToLowerInvariant();
                    break;
                case ETextCase.ToUpperCase:
                    finalText = text.ToUpperInvariant();
                    break;
            }

            if ( _text != null )
            {
                _text.text = finalText;
            }

            if ( _inputField != null )
            {
                _inputField.text = finalText;
            }

            // Both axes are laid out straight away, so the fitter's size matches the text just
            // written.
            if ( _sizeFitter != null )
            {
                _sizeFitter.SetLayoutHorizontal();

                _sizeFitter.SetLayoutVertical();
            }
        }
    }
}
