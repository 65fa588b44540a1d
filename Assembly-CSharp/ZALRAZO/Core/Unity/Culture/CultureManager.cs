using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Core.Unity.Culture
{
	/// <summary>
	/// Languages of the translations (French and English are the longer names of FR and EN).
	/// </summary>
	public enum Language { FR = 0, EN = 1, French = FR, English = EN }

	/// <summary>
	/// One language's text for a key; the text is copied when the key is translated, so the value can be reused.
	/// </summary>
	public class LanguageValue
	{
		public Language language { get; }
		public string value { get; private set; }

		public LanguageValue(Language language, string value)
		{
			this.language = language;
			this.value = value;
		}

		public void UpdateValue(string value) => this.value = value;
	}

	/// <summary>
	/// A table of translations: its keys get the prefix ("prefix.key"); sub tables are set up with it.
	/// Every table that is not a sub table is found and set up by CultureManager.
	/// </summary>
	public abstract class CultureData
	{
		protected readonly List<CultureData> subCultureData = new List<CultureData>();

		public virtual bool isSubCultureData => false;
		protected abstract string prefix { get; }
		protected abstract void SetupTranslations();
		protected virtual void CreateSubTranslations() { }

		protected string GetLangKey(string key) => prefix + "." + key;

		internal void Setup()
		{
			CreateSubTranslations();
			SetupTranslations();
			foreach (CultureData sub in subCultureData) sub.Setup();
		}
	}

	public static class CultureManagerUtils
	{
		public static void TranslateString(string key, params LanguageValue[] values) => CultureManager.Add(key, values);
	}

	/// <summary>
	/// Holds the translations per key and the current language. A key is looked up as given, then as the key of a table ("prefix.key").
	/// </summary>
	public static class CultureManager
	{
		private static Dictionary<string, Dictionary<Language, string>> _translations;

		public static Language currentLanguage { get; set; } = Language.FR;

		private static Dictionary<string, Dictionary<Language, string>> translations
		{
			get
			{
				if (_translations == null)
				{
					_translations = new Dictionary<string, Dictionary<Language, string>>();
					foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
						.Where(t => t.IsSubclassOf(typeof(CultureData)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
					{
						CultureData data = (CultureData)Activator.CreateInstance(type);
						if (!data.isSubCultureData) data.Setup();
					}
				}
				return _translations;
			}
		}

		internal static void Add(string key, LanguageValue[] values)
		{
			if (!translations.TryGetValue(key, out Dictionary<Language, string> byLanguage))
				translations[key] = byLanguage = new Dictionary<Language, string>();
			foreach (LanguageValue value in values) byLanguage[value.language] = value.value;
		}

		public static bool TryGetValue(string key, out string value, string defaultValue = null)
		{
			value = defaultValue;
			if (string.IsNullOrEmpty(key)) return false;
			Dictionary<Language, string> byLanguage;
			if (!translations.TryGetValue(key, out byLanguage))
				byLanguage = translations.Where(t => t.Key.EndsWith("." + key)).Select(t => t.Value).FirstOrDefault();
			if (byLanguage == null || !byLanguage.TryGetValue(currentLanguage, out string text)) return false;
			value = text;
			return true;
		}

		public static string GetValue(string key, string defaultValue = null)
		{
			TryGetValue(key, out string value, defaultValue ?? key);
			return value;
		}

		public static string GetFormattedLanguage(Language language) => language == Language.EN ? "English" : "Français";
	}
}
