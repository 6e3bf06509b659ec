/*
 * Offers language, units and speech options that are built from the user profile and applied
 * through UserProfilePersistence. PreLoad subscribes RefreshItems to TextLocalization.OnLocalize,
 * so localization events rebuild the rows. OnEnable rebuilds them too. The starting indices are
 * read from the profile only when it is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
	public class GeneralOptionsViewModel : global::Branevia.UI.MVVM.ViewModel,IPreLoad
	{
		public PropertyBinding<List<OptionsItemModelBinding>> Items;

		/// <summary>
		/// Parallel to LanguageCodes: the dropdown index selects the code at the same position, so
		/// both lists must keep the same order and length.
		/// </summary>
		private static readonly List<string> LanguageNames = new List<string>
		{
			"english",
			"português",
			"FRANÇAIS",
			"español",
			"DEUTSCH",
			"ITALIANO",
			"русский",
			"日本語",
			"简体中文",
			"繁體中文",
			"한국어"
		};
		
		private static readonly List<string> LanguageCodes = new List<string>
		{
			"en",
			"pt",
			"fr",
			"es",
			"de",
			"it",
			"ru",
			"jp",
			"cs",
			"tw",
			"kr"
		};

		/// <summary>
		/// The cached starting indices keep their last values (0 before any read) whenever the
		/// profile is not ready.
		/// </summary>
		private int _startingLanguage;

		private int _startingUnits;

		private int _startingSpeeches;

		public void PreLoad()
		{
			TextLocalization.OnLocalize += RefreshItems;
		}
		
		void OnEnable()
		{
			RefreshItems();
		}
		
		private void RefreshItems()
		{
			RetrieveProfileData();
			Items.Value = new List<OptionsItemModelBinding>
			{
				new OptionsItemModelBinding("language", EOptionsItemType.Dropdown, LanguageNames.ToList(), _startingLanguage, HandleLanguageSelected, true, false),
				new OptionsItemModelBinding("units", EOptionsItemType.LeftRight, new List<string>() { "miles", "kilometers" }, _startingUnits, HandleUnitsSelected, true, true),
				new OptionsItemModelBinding("speeches", EOptionsItemType.LeftRight, new List<string>() { "on", "off" }, _startingSpeeches, HandleSpeechesSelected, true, true),
			};
		}
		
		private void RetrieveProfileData()
		{
			if (!UserProfilePersistence.Instance.UserProfileReady)
			{
				return;
			}
			var profile = UserProfilePersistence.Instance.UserProfile;
			
			// List.FindIndex returns -1 for a code that is not in LanguageCodes.
			_startingLanguage = FindLanguageIndex(profile.SelectedLanguage);
			_startingUnits = FindUnitsIndex(profile.FavoriteSpeedUnity);
			_startingSpeeches = FindIndex(profile.SpeechOn);
		}
		
		private void HandleLanguageSelected(int index)
		{
			var lang = LanguageCodes[index];
			
			UserProfilePersistence.Instance.SetSelectedLanguage(lang);
			// The code is persisted to the profile first, then the active localization is
			// switched.
			TextLocalization.SelectLanguage(lang);
		}

		private void HandleUnitsSelected(int index)
		{
			var unit = SpeedConverterUtils.SpeedUnity.MilesPerHour;
			if (index == 1)
			{
				unit = SpeedConverterUtils.SpeedUnity.KilometersPerHour;
			}
			UserProfilePersistence.Instance.SetFavoriteSpeedUnity(unit);
		}

		private void HandleSpeechesSelected(int index)
		{
			// Index 0 is "on", so it enables speech.
			UserProfilePersistence.Instance.SetSpeech(index == 0);
		}
		
		private int FindLanguageIndex(string value)
		{
			return LanguageCodes.FindIndex(l => l == value);
		}
		
		private int FindUnitsIndex(SpeedConverterUtils.SpeedUnity value)
		{
			// Any unit other than miles per hour maps to index 1, "kilometers".
			if (value == SpeedConverterUtils.SpeedUnity.MilesPerHour)
			{
				return 0;
			}
			return 1;
		}
		
		private int FindIndex(bool value)
		{
			return System.Convert.ToInt16(!value);
		}
	}
}
