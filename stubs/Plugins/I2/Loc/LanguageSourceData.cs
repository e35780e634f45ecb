// Stand-in of I2 Localization's language source: a table of terms, each with one translation per
// language of the source. The game's terms are loaded into it by whoever hosts the game.
using System;
using System.Collections.Generic;
using System.Text;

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
		/// Adds the terms of a CSV table: a first line `Key,` and the languages' names, then a line
		/// a term with its texts, quoted as CSV quotes. A term already in the source takes the new
		/// texts; an empty one leaves its text in that language as it is, so that several files
		/// can each give some languages of a term.
		/// </summary>
		public void ImportCsv(string csv)
		{
			List<List<string>> rows = ReadCsv(csv);
			if (rows.Count == 0)
				return;
			List<string> header = rows[0];
			for (int i = 1; i < header.Count; i++)
				AddLanguage(header[i], null);
			foreach (List<string> row in rows.GetRange(1, rows.Count - 1))
			{
				if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
					continue;
				TermData term = AddTerm(row[0]);
				for (int i = 1; i < header.Count && i < row.Count; i++)
					if (row[i].Length > 0)
						term.Languages[GetLanguageIndex(header[i])] = row[i];
			}
		}

		private static List<List<string>> ReadCsv(string csv)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < csv.Length; i++)
			{
				char c = csv[i];
				if (quoted)
				{
					if (c != '"')
						field.Append(c);
					else if (i + 1 < csv.Length && csv[i + 1] == '"')
						field.Append(csv[++i]);
					else
						quoted = false;
				}
				else if (c == '"')
					quoted = true;
				else if (c == ',')
				{
					row.Add(field.ToString());
					field.Clear();
				}
				else if (c == '\n')
				{
					row.Add(field.ToString());
					field.Clear();
					rows.Add(row);
					row = new List<string>();
				}
				else if (c != '\r')
					field.Append(c);
			}
			if (field.Length > 0 || row.Count > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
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
