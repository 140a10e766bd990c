// Stand-in for the I2 Localization plug-in (I2.Loc): its language source is the game's Resources "I2Languages" (a plain
// file, a term a line with its text per language); a term the source does not hold comes back as the term itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
	}

	public static class LocalizationManager
	{
		private static readonly string[] languages = { "English", "Spanish" };
		private static readonly string[] codes = { "en", "es" };

		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		/// <summary>
		/// A plain property in this stub, unlike I2, whose setter also sets the language code and
		/// relocalizes what is loaded.
		/// </summary>
		public static string CurrentLanguage { get; set; } = "English";

		private static Dictionary<string, string[]> source; // term: its texts in the order of languages

		static LocalizationManager() => EngineLoop.onReset += () => { ParamManagers.Clear(); CurrentLanguage = "English"; source = null; };

		private static string[] Texts(string Term)
		{
			if (source == null && Resources.Load<TextAsset>("I2Languages") is TextAsset asset)
				source = asset.text.Split('\n').Skip(1).Select(l => l.TrimEnd('\r').Split('\t')).Where(c => c.Length > 1).ToDictionary(c => c[0], c => c.Skip(1).ToArray());
			return source != null && Term != null && source.TryGetValue(Term, out var texts) ? texts : null;
		}

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
			bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			var i = Array.IndexOf(languages, overrideLanguage ?? CurrentLanguage);
			var text = Texts(Term) is string[] t && i >= 0 && i < t.Length && t[i] != "" ? t[i] : Term;
			// I2's parameters: {[NAME]} takes the first value a parameter manager gives.
			return applyParameters ? Regex.Replace(text, @"\{\[(\w+)\]\}", m => ParamManagers.Select(p => p.GetParameterValue(m.Groups[1].Value)).FirstOrDefault(v => v != null) ?? m.Value) : text;
		}

		public static bool TermExists(string Term) => Texts(Term) != null;

		/// <summary>
		/// A fixed English and Spanish list in this stub, ignoring SkipDisabled, unlike I2, which
		/// lists the languages of its loaded sources.
		/// </summary>
		public static List<string> GetAllLanguages(bool SkipDisabled = true) => new List<string>(languages);

		public static List<string> GetAllLanguagesCode(bool allowRegions = true, bool SkipDisabled = true) => new List<string>(codes);

		public static string GetLanguageCode(string Language)
		{
			int i = Array.FindIndex(languages, l => string.Equals(l, Language, StringComparison.OrdinalIgnoreCase));
			return i < 0 ? "" : codes[i];
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
		{
			if (Language == null) return false;
			if (AllowDiscartingRegion && Language.Contains(" (")) Language = Language.Substring(0, Language.IndexOf(" ("));
			return GetLanguageCode(Language) != "";
		}
	}

	[Serializable]
	public struct LocalizedString
	{
		public string mTerm;

		public static implicit operator string(LocalizedString s) => LocalizationManager.GetTranslation(s.mTerm);
		public static implicit operator LocalizedString(string term) => new LocalizedString { mTerm = term };
	}
}
