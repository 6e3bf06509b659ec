/*
 * Turns a bound value into display text in one of two ways. A string can be used as a localization
 * key: its translation is shown and is shown again whenever TextLocalization raises OnLocalize
 * while the binding is subscribed. Otherwise the value goes through an optional composite format
 * string with invariant-culture numbers whose group separator can be overridden. Integers from 0
 * to 255 come from a static table per format, so repeated updates reuse the same strings.
 * Initialize runs from Awake or from the first SetValue, whichever comes first.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Branevia.UI.MVVM.Bindings.Text
{
	/// <summary>
	/// Represents a basic text binding. The constructor argument is a string
	/// containing a value to be bound to something in the view model.
	/// </summary>
	public class TextBinding : BaseTextBinding
    {
        [SerializeField]
		private bool _localizeValue;
        
        [SerializeField]
		private string _format;
        
        [SerializeField]
		private string _thousandSeparator;

        private readonly StringBuilder _stringBuilder;
        private NumberFormatInfo _formatProvider;
        private bool _isInitialized;
        private string _localizationKey;
        private bool _localized;

        private const int _numberToStringLength = 256;

        /// <summary>
        /// Shared by all instances and keyed by format string; each entry holds the formatted text
        /// of 0 to 255, built on first use of that format.
        /// </summary>
        private static readonly Dictionary< string, string[] > _numberToString = new Dictionary<string, string[]>();
		
        protected TextBinding()
        {
            _stringBuilder = new StringBuilder( 20 );
        }

        private string NumberToString( int number )
        {
            string[] toStringLookupTable;
            if ( !_numberToString.TryGetValue( _format, out toStringLookupTable ) )
            {
                toStringLookupTable = new string[ _numberToStringLength ];
                for ( var i = 0; i < toStringLookupTable.Length; i++ )
                {
                    toStringLookupTable[ i ] = ObjectToString( i );
                }

                _numberToString.Add( _format, toStringLookupTable );
            }

            // For example, 42 returns the cached entry 42, while -1 or 300 is formatted anew on
            // every call.
            return number >= 0 && number < toStringLookupTable.Length ? toStringLookupTable[ number ] : ObjectToString( number );
        }

        protected override void Awake()
        {
            base.Awake();

            Initialize();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The subscription depends on a key already being set when the object is enabled. The
            // _localized flag records whether OnDisable has a handler to remove.
            if ( !string.IsNullOrEmpty( _localizationKey ) )
            {
                _localized = true;
                TextLocalization.OnLocalize += Localize;
            }
            else
            {
                _localized = false;
            }
        }

        private void OnDisable()
        {
            if ( _localized )
            {
                TextLocalization.OnLocalize -= Localize;
            }
        }

        private void Initialize()
        {
            if ( _isInitialized )
            {
                return;
            }
            _isInitialized = true;

            // The invariant culture's NumberFormat is read-only, so it is cloned before the
            // separator can be set on it.
            _formatProvider = (NumberFormatInfo )CultureInfo.InvariantCulture.NumberFormat.Clone();

            if ( !string.IsNullOrEmpty( _thousandSeparator ) )
            {
                _formatProvider.NumberGroupSeparator = _thousandSeparator;
            }
        }

        private string ObjectToString( object obj )
        {
            // With no format, plain ToString is used and the separator setting has no effect.
            if ( string.IsNullOrEmpty( _format ) )
            {
                return obj.ToString();
            }

            // Collections of reference types are converted to an object array before formatting.
            var objects = obj as object[];
            // Turning a collection into an object array makes each element its own format
            // argument. For example, "{0}/{1}" with a string array of "3" and "5" gives "3/5".
            // Collections of value types such as List<int> are not IEnumerable<object> and stay a
            // single argument.
            if ( objects == null && obj is IEnumerable<object> )
            {
                objects = ( ( IEnumerable<object> )obj ).ToArray();
            }

            // The one builder is cleared and reused instead of allocating a new one on each call.
            _stringBuilder.Length = 0;
            _stringBuilder.AppendFormat( _formatProvider, _format, objects ?? obj );
            return _stringBuilder.ToString();
        }

        private void Localize()
        {
            if ( !string.IsNullOrEmpty( _localizationKey ) )
            {
                // Note: Does not uses the format here.
                SetText( TextLocalization.Localize( _localizationKey ) );
            }
        }

        protected override void SetValue( object obj )
        {
            // A null value leaves the current text unchanged.
            if ( obj == null )
            {
                return;
            }

            Initialize();

            // The key is cleared on every non-null value, so Localize stops replacing text that
            // came from a later, non-localized value.
            _localizationKey = null;
            if ( _localizeValue )
            {
                // In localize mode, a non-string value is ignored and the text stays as it was.
                var localizationKey = obj as string;
                if ( localizationKey != null )
                {
                    _localizationKey = localizationKey;
                    Localize();
                }

                return;
            }

            // Use custom implementation for integers which is the most common type to translate to string.
            var asInt = obj as int?;
            // This only matches a boxed int. Long, short and other numeric types go through
            // ObjectToString.
            if ( asInt.HasValue )
            {
                SetText( NumberToString( asInt.Value ) );
                return;
            }

            SetText( ObjectToString( obj ) );
        }
	}
}
