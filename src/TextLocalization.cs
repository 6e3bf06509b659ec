using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
	
public static class TextLocalization
{
	// Accessor for the currently available languages
	public static string[] AvailableLanguages {get; private set;}

	// Accessor for the current language
	public static string CurrentLanguage
	{
		// This is empty before any file has been loaded, and also after SelectLanguage was given a
		// language not found in the table.
		get { return AvailableLanguages != null && m_currentLanguageIndex >= 0 ? AvailableLanguages[m_currentLanguageIndex] : string.Empty; }
	}

	// Raised whenever localization process has finished
	public static event Action OnLocalize;

	// Dictionary defining the localization strings
	static private readonly Dictionary<string, string[]> m_dictionary = new Dictionary<string, string[]>();
	static private TextLocalizationFiles m_localizationAsset;
	static private int m_nbLocaFiles;
	static private int m_currentLanguageIndex = -1;
	static private bool m_init;

	static List<string> m_ignoredLanguages;
	static List<string> IgnoredLanguages
	{
		get
		{
			if(m_ignoredLanguages == null)
			{
				m_ignoredLanguages = new List<string>();
			}

			return m_ignoredLanguages;
		}
	}


	public static List<string> Keys
	{
		// This is a copy, so changing the list does not touch the dictionary.
		get { return new List<string>(m_dictionary.Keys); }
	}

	// Loads localization file. Must be called before text localization may start.
	// This clears all previous localization data.
	public static void Init()
	{
		if(m_init)
		{
			return;
		}

		m_localizationAsset = Resources.Load<TextLocalizationFiles>("Localization");
		// Files are reparsed only when the file count changed or nothing is loaded. Otherwise
		// existing entries are kept.
		if(m_nbLocaFiles != m_localizationAsset.files.Length || m_dictionary.Count == 0)
		{
			m_dictionary.Clear();
			foreach(TextAsset file in m_localizationAsset.files)
			{
				Load(file);
			}
			m_nbLocaFiles = m_localizationAsset.files.Length;
		}
		m_init = true;
	}

	// Loads localization data from a CSV file (see RFC 4180). If file already exist it gets overwritten.
	// Language list in CSV file may be greater than just one language. Language selection is up to game.
	public static bool Load(TextAsset p_text)
	{
		return (p_text != null && LoadCSV(new CSVReader(p_text)));
	}

	// Loads localization data from a string. Everything else identical to Load(TextAsset p_text).
	public static bool Load(string p_text)
	{
		return (p_text != null && LoadCSV(new CSVReader(p_text)));
	}

	static bool LoadCSV(CSVReader reader)
	{
		List<string> lineData;

		// Read first line
		lineData = reader.ReadCSV();

		// Check for minimum requirements
		if (lineData.Count < 2)
		{
			return(false);
		}

		// Check first element
		if (!string.Equals(lineData[0], "KEY"))
		{
            Debug.LogWarning("Invalid localization CSV file. The first value is expected to be 'KEY', followed by language columns.\nInstead found '" + lineData[0] + "'");
			return(false);
		}

		// Only the first accepted header defines the languages. Values are stored by column
		// position, so every later file must list its languages in the same order.
		if(AvailableLanguages == null)
		{
			// Reserve strings for each available language
			AvailableLanguages = new string[lineData.Count - 1];

			for (int i = 1; i < lineData.Count; i++)
			{
				AvailableLanguages[i - 1] = lineData[i];
			}
			m_currentLanguageIndex = 0;
		}

		lineData = reader.ReadCSV();
		while (lineData != null)
		{
			// There is one value per column after the key. A row shorter than the header gives a
			// shorter array, which is why Localize checks the index against the length.
			string[] strValues = new string[lineData.Count - 1];
			bool exists = false;

			for (int i = 0; i < strValues.Length; i++)
			{
				strValues[i] = lineData[i + 1];
				exists |= !string.IsNullOrEmpty(lineData[i + 1]);
			}
			try
			{
				// Rows with an empty key, or with every language cell empty, are skipped. A
				// repeated key replaces the earlier row through the indexer.
				if (!string.IsNullOrEmpty(lineData [0]) && exists)
				{
					m_dictionary[lineData[0]] = strValues;
				}
			}
			catch (Exception)
			{
				Debug.LogError (string.Format ("Unable to add '{0}' to the Localization dictionary. Found the double", lineData [0]));
			}
			lineData = reader.ReadCSV();
		}

		return true;
	}


	// Selects the language to be used throughout the game. If Localization asset not loaded throws a null-reference exception. Otherwise it returns whether the language have been
	// found from localization data.
	public static bool SelectLanguage(string p_language)
	{
		if(AvailableLanguages == null)
		{
			Init();
		}
		// "en" must never be in the ignored list, or this call recurses without end.
		if(IgnoredLanguages.Contains(p_language))
		{
			return SelectLanguage("en");
		}
		// The index is reset first, so an unknown language leaves no selection and Localize then
		// returns *key* for everything.
		m_currentLanguageIndex = -1;
		for (int i = 0; i < AvailableLanguages.Length; ++i)
		{
			if (AvailableLanguages[i] == p_language)
			{
				m_currentLanguageIndex = i;
				break;
			}
		}
		// Update Labels
		if(Application.isPlaying)
		{
			if(EventSystem.current != null)
			{
				EventSystem.current.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
			}

			OnLocalize.SafeCall();
		}
		return (m_currentLanguageIndex != -1);
	}

	// Localizes a string. If the word is not found from the localization dictionary the key is returned inside the asterics (For debug purposes)
	public static string Localize(string p_key)
	{
		if(!m_init)
		{
			Init();
		}
		string[] strs;
		if(m_currentLanguageIndex != -1 && m_dictionary.TryGetValue(p_key, out strs) && m_currentLanguageIndex < strs.Length && !string.IsNullOrEmpty(strs[m_currentLanguageIndex]))
		{
			return strs[m_currentLanguageIndex];
		}

		// For example, a missing "MENU_PLAY" gives "*MENU_PLAY*".
		return string.Format("*{0}*", p_key);
	}

	public static string[] GetAll(string p_key)
	{
		string[] strs;
		if(m_dictionary.TryGetValue(p_key, out strs))
		{
			// This returns the stored array, one entry per language column. Init is not called
			// here, so this gives null before any loading.
			return strs;
		}
		return null;
	}

	public static bool IsInitialized()
	{
		return m_init;
	}

	public static bool Exists(string p_key)
	{
		return m_dictionary.ContainsKey(p_key);
	}
}
