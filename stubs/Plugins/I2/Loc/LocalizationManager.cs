// Stand-in of I2 Localization's manager: terms are looked up in the language sources that are
// registered in Sources, in the current language, and parameters written {[NAME]} are filled in.
// At start it registers the game's language source: every CSV file under Resources/Languages,
// merged into one source. The language chosen is kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private static readonly Regex ParameterPattern = new Regex(@"\{\[(.*?)\]\}");

		private const string LanguagePref = "Language";

		public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

		static LocalizationManager()
		{
			var source = new LanguageSourceData();
			foreach (TextAsset file in Resources.LoadAll<TextAsset>("Languages"))
				source.ImportCsv(file.text);
			if (source.mTerms.Count > 0)
				Sources.Add(source);
		}

		/// <summary>
		/// Asked for the values of parameters, after those of the text's own game object.
		/// </summary>
		public static readonly List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		/// <summary>
		/// Raised when the current language changes, so that shown texts are translated again.
		/// </summary>
		public static event Action OnLocalizeEvent;

		/// <summary>
		/// Kept in PlayerPrefs, so that the next start has it; until one is set, the first
		/// language of the sources.
		/// </summary>
		public static string CurrentLanguage
		{
			get
			{
				string language = PlayerPrefs.GetString(LanguagePref, null);
				return string.IsNullOrEmpty(language) ? GetAllLanguages().FirstOrDefault() : language;
			}
			set
			{
				if (PlayerPrefs.GetString(LanguagePref, null) == value)
					return;
				PlayerPrefs.SetString(LanguagePref, value);
				OnLocalizeEvent?.Invoke();
			}
		}

		public static List<string> GetAllLanguages()
		{
			return Sources.SelectMany(s => s.mLanguages).Select(l => l.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		}

		public static bool HasLanguage(string language)
		{
			return Sources.Any(s => s.GetLanguageIndex(language) >= 0);
		}

		/// <summary>
		/// With ignoreRegion, a name's region in brackets is left out on both sides, so "English"
		/// matches "English (Canada)"; ignoreCase compares letters regardless of case; without
		/// allSources only the first source is searched.
		/// </summary>
		public static bool HasLanguage(string language, bool ignoreRegion, bool ignoreCase, bool allSources)
		{
			StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			string wanted = ignoreRegion ? WithoutRegion(language) : language;
			return Sources.Take(allSources ? Sources.Count : 1).SelectMany(s => s.mLanguages)
				.Any(l => string.Equals(ignoreRegion ? WithoutRegion(l.Name) : l.Name, wanted, comparison));
		}

		private static string WithoutRegion(string name)
		{
			int bracket = name?.IndexOf('(') ?? -1;
			return bracket < 0 ? name : name.Substring(0, bracket).TrimEnd();
		}

		/// <summary>
		/// The name of the language with that code, or null when no source has it.
		/// </summary>
		public static string GetLanguageFromCode(string code)
		{
			return GetLanguageFromCode(code, true);
		}

		/// <summary>
		/// Without exactMatch, a code also matches by its language part alone: "en" finds the
		/// language coded "en-US", when no language has the code itself.
		/// </summary>
		public static string GetLanguageFromCode(string code, bool exactMatch)
		{
			List<LanguageData> languages = Sources.SelectMany(s => s.mLanguages).ToList();
			LanguageData found = languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
			if (found == null && !exactMatch && code != null)
			{
				string part = code.Split('-')[0];
				found = languages.FirstOrDefault(l => l.Code != null && string.Equals(l.Code.Split('-')[0], part, StringComparison.OrdinalIgnoreCase));
			}
			return found?.Name;
		}

		/// <summary>
		/// The translation of the term in overrideLanguage, or else the current language; null when
		/// no source translates it. Texts are not reordered for right-to-left languages.
		/// </summary>
		public static string GetTranslation(string term, bool fixForRightToLeft = true, int maxLineLength = 0, bool ignoreNumbers = true,
			bool applyParameters = false, GameObject parametersRoot = null, string overrideLanguage = null)
		{
			string language = overrideLanguage ?? CurrentLanguage;
			foreach (LanguageSourceData source in Sources)
			{
				if (source.TryGetTranslation(term, language, out string translation))
					return applyParameters ? ApplyLocalizationParams(translation, parametersRoot) : translation;
			}
			return null;
		}

		/// <summary>
		/// Replaces each {[NAME]} whose value a parameter manager knows, first those on root.
		/// </summary>
		public static string ApplyLocalizationParams(string translation, GameObject root)
		{
			if (string.IsNullOrEmpty(translation))
				return translation;
			IEnumerable<ILocalizationParamsManager> managers = ParamManagers;
			if (root != null)
				managers = root.GetComponents<MonoBehaviour>().OfType<ILocalizationParamsManager>().Concat(managers);
			return ParameterPattern.Replace(translation, match =>
			{
				foreach (ILocalizationParamsManager manager in managers)
				{
					string value = manager.GetParameterValue(match.Groups[1].Value);
					if (value != null)
						return value;
				}
				return match.Value;
			});
		}
	}
}
