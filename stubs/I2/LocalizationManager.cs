// Stand-in for I2 Localization's LocalizationManager: reads the project's language table
// (I2Languages.tsv beside the program: a header "Key<TAB>es…", one row a term).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static Dictionary<string, string[]> terms;
		static string[] languages;

		public static string CurrentLanguageCode { get; set; } = "es";

		// The term's text in the current language, or null when the table has none.
		public static string GetTranslation(string term)
		{
			if (terms == null)
			{
				string[] rows = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "I2Languages.tsv"));
				languages = rows[0].Split('\t');
				terms = rows.Skip(1).Select(r => r.Split('\t')).GroupBy(r => r[0]).ToDictionary(g => g.Key, g => g.First());
			}
			int column = Array.IndexOf(languages, CurrentLanguageCode);
			return column > 0 && terms.TryGetValue(term, out string[] row) && column < row.Length && row[column] != string.Empty ? row[column] : null;
		}
	}
}
