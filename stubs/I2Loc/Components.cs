// Stand-in for the I2 Localization plug-in's components (I2.Loc): Localize, LocalizeDropdown, GoogleTranslation.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	/// <summary>
	/// Empty here: the plug-in's Localize translates its target's text, which this stub never does.
	/// </summary>
	public class Localize : MonoBehaviour
	{
	}

	public class LocalizeDropdown : MonoBehaviour
	{
		public List<string> _Terms = new List<string>();

		void OnEnable() => UpdateLocalization();

		public void UpdateLocalization()
		{
			var dropdown = GetComponent<Dropdown>();
			if (dropdown == null) return;
			dropdown.options.Clear();
			foreach (var term in _Terms) dropdown.options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation(term)));
			dropdown.RefreshShownValue();
		}
	}

	// No machine translation here: the text comes back unchanged, a frame later, as from a web answer.
	public static class GoogleTranslation
	{
		public delegate void fnOnTranslated(string Translation, string Error);

		private static MonoBehaviour runner;

		static GoogleTranslation() => EngineLoop.onReset += () => runner = null;

		public static void Translate(string text, string LanguageCodeFrom, string LanguageCodeTo, fnOnTranslated OnTranslationReady)
		{
			if (runner == null)
			{
				var go = new GameObject("I2_Coroutiner") { hideFlags = HideFlags.HideAndDontSave };
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			runner.StartCoroutine(Answer(text, OnTranslationReady));
		}

		private static IEnumerator Answer(string text, fnOnTranslated OnTranslationReady)
		{
			yield return null;
			OnTranslationReady(text, null);
		}

		private class Runner : MonoBehaviour { }
	}
}

namespace I2.Loc.SimpleJSON
{
	/// <summary>
	/// No members here, unlike the plug-in's JSON parser node.
	/// </summary>
	public abstract class JSONNode { }
}
