// Stand-in of I2 Localization's language source: a table of terms, each with one translation per
// language of the source. The game's terms are loaded into it by whoever hosts the game.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
	[Serializable]
	public class LanguageData
	{
		public string Name;
		public string Code;
	}

	[Serializable]
	public class TermData
	{
		public string Term;
		/// <summary>
		/// One translation per language, in the order of the source's languages.
		/// </summary>
		public string[] Languages = new string[0];
	}

	[Serializable]
	public class LanguageSourceData
	{
		public List<LanguageData> mLanguages = new List<LanguageData>();
		public List<TermData> mTerms = new List<TermData>();

		/// <summary>
		/// Languages compare by name, ignoring case; -1 when the source lacks it.
		/// </summary>
		public int GetLanguageIndex(string language)
		{
			return mLanguages.FindIndex(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase));
		}

		public TermData GetTermData(string term)
		{
			return mTerms.Find(t => t.Term == term);
		}

		/// <summary>
		/// Adds a language, with an empty translation in each term, unless the source has it.
		/// </summary>
		public void AddLanguage(string name, string code)
		{
			if (GetLanguageIndex(name) >= 0)
				return;
			mLanguages.Add(new LanguageData { Name = name, Code = code });
			foreach (TermData term in mTerms)
				Array.Resize(ref term.Languages, mLanguages.Count);
		}

		/// <summary>
		/// Returns the term, added with no translations when the source lacks it.
		/// </summary>
		public TermData AddTerm(string term)
		{
			TermData data = GetTermData(term);
			if (data == null)
			{
				data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
				mTerms.Add(data);
			}
			return data;
		}

		/// <summary>
		/// False when the source lacks the term or the language, or holds no text for them.
		/// </summary>
		public bool TryGetTranslation(string term, string language, out string translation)
		{
			translation = null;
			int index = GetLanguageIndex(language);
			TermData data = GetTermData(term);
			if (index < 0 || data == null || index >= data.Languages.Length)
				return false;
			translation = data.Languages[index];
			return !string.IsNullOrEmpty(translation);
		}
	}
}
