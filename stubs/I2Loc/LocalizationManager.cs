// Stand-in for the I2 Localization plug-in (I2.Loc): no language source here, so a term comes back as the term itself.
using System;
using System.Collections.Generic;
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

		public static string CurrentLanguage { get; set; } = "English";

		static LocalizationManager() => EngineLoop.onReset += () => { ParamManagers.Clear(); CurrentLanguage = "English"; };

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
			bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return Term;
		}

		public static bool TermExists(string Term) => false;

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
