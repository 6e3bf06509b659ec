using System;
using UnityEngine;
using UnityEngine.UI;

	[RequireComponent(typeof(Text))]
	public class TextLocalize : MonoBehaviour
	{
		// Key for localization. If the key is not specified text of the Label is used for the key.
		public string key;
	
		// Does the localized value should be enclosed with text
		public bool Enclose = false;
	
		// Text used to enclose the localized value text
		public string EncloseText;

		public bool ForceUpperCase;

		private Text label;
	
		// Accessor for Text
		private Text _Label
		{
			get
			{
				if(label == null)
				{
					label = GetComponent<Text>();
				}
				
				return label;
			}
		}
		
		// Accessor for Text.text
		public string value
		{
			get { return _Label.text; }
			set
			{
				// Null or empty results are ignored, so the label keeps its previous text.
				if(!string.IsNullOrEmpty(value))
				{
					_Label.text = value;
				}
			}
		}

		
		public void OnLocalize()
		{
			if (string.IsNullOrEmpty(key))
			{
				// The original label text is stored as the key. Later relocalizations then reuse
				// it rather than the translated text.
				key = _Label.text;	
			}
			if(!string.IsNullOrEmpty(key))
			{
				value = TextLocalization.Localize(key);
			}

			// This matches the fallback form Localize returns for a missing key.
			if(value == "*" + key + "*")
			{
				Debug.LogWarning("[TextLocalization] Localization key not found: '" + value + "' Object: " + gameObject.name, this);
			}
			// The value was just replaced by Localize, so wrapping and upper-casing do not pile up
			// across calls.
			if (Enclose)
			{
				value = EncloseText + value + EncloseText;
			}
			if (ForceUpperCase)
			{
				value = value.ToUpperInvariant();
			}
		}

		// When the TextLocalization is first initialized get the item's text
		void Awake()
		{
			label = GetComponent<Text>();
		}
		
		// Localize the text item
		void OnEnable()
		{
			OnLocalize();
			TextLocalization.OnLocalize += OnLocalize;
		}

		private void OnDisable()
		{
			// The event is static, so without this it would keep calling disabled or destroyed
			// components.
			TextLocalization.OnLocalize -= OnLocalize;
		}

		// Localize the text item
		void Start()
		{
			OnLocalize();
		}
	}
