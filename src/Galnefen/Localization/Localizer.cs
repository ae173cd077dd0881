/*
 * Works out the player's language once from Unity's system language and caches it. English, French
 * and Spanish are split into an Americas or a European variant by the local time zone's base
 * offset. The culture is built from that language's culture code and cached too, so neither value
 * changes for the rest of the run. GetString returns the key itself, filled in with any arguments
 * by string.Format, and TextView displays that result.
 */
using System.Threading.Tasks;
using System.Globalization;

namespace Galnefen.Localization
{
	// Does some basic checking to localize the string given and return the result given the current environment and settings
	public static class Localizer
	{
		public enum Language
		{
			None,
			AmericanEnglish,
			BritishEnglish,
			FranceFrench,
			CanadaFrench,
			Italian,
			German,
			SpainSpanish,
			LatinAmericaSpanish,
			TaiwanChinese,
			PRCChinese,
			Japanese,
			Korean,
			Russian,
			Arabic,
			PortugueseBrazilian,
			Dutch,
			Turkish,
		}

		public static Language currentLanguage
		{
			get
			{
				// None marks the language as not yet chosen; once it is set, it is never
				// recomputed.
				if (_currentLanguage == Language.None)
				{
					switch (UnityEngine.Application.systemLanguage)
					{
						case UnityEngine.SystemLanguage.English:
							var tzEnglish = System.TimeZoneInfo.Local;
							// Base offsets from -10 to -3 hours count as the Americas. Example:
							// UTC-5 gives AmericanEnglish, while UTC+0 and UTC-11 give
							// BritishEnglish. TimeSpan.Hours truncates, so UTC-3:30 reads as -3
							// and counts as the Americas. BaseUtcOffset ignores daylight saving.
							if (tzEnglish.BaseUtcOffset.Hours > -11 && tzEnglish.BaseUtcOffset.Hours < -2)
							{
								_currentLanguage = Language.AmericanEnglish;
							}
							else
							{
								_currentLanguage = Language.BritishEnglish;
							}
							break;
						case UnityEngine.SystemLanguage.Arabic:
							_currentLanguage = Language.Arabic;
							break;
						case UnityEngine.SystemLanguage.Dutch:
							_currentLanguage = Language.Dutch;
							break;
						case UnityEngine.SystemLanguage.French:
							var tzFrench = System.TimeZoneInfo.Local;
							if (tzFrench.BaseUtcOffset.Hours > -11 && tzFrench.BaseUtcOffset.Hours < -2)
							{
								_currentLanguage = Language.CanadaFrench;
							}
							else
							{
								_currentLanguage = Language.FranceFrench;
							}
							break;
						case UnityEngine.SystemLanguage.German:
							_currentLanguage = Language.German;
							break;
						case UnityEngine.SystemLanguage.Italian:
							_currentLanguage = Language.Italian;
							break;
						case UnityEngine.SystemLanguage.Japanese:
							_currentLanguage = Language.Japanese;
							break;
						case UnityEngine.SystemLanguage.Korean:
							_currentLanguage = Language.Korean;
							break;
						case UnityEngine.SystemLanguage.Portuguese:
							_currentLanguage = Language.PortugueseBrazilian;
							break;
						case UnityEngine.SystemLanguage.Russian:
							_currentLanguage = Language.Russian;
							break;
						// Basque and Catalan are both mapped to the Spain Spanish variant.
						case UnityEngine.SystemLanguage.Basque:
						case UnityEngine.SystemLanguage.Catalan:
							_currentLanguage = Language.SpainSpanish;
							break;
						case UnityEngine.SystemLanguage.Spanish:
							var tzSpanish = System.TimeZoneInfo.Local;
							if (tzSpanish.BaseUtcOffset.Hours > -11 && tzSpanish.BaseUtcOffset.Hours < -2)
							{
								_currentLanguage = Language.LatinAmericaSpanish;
							}
							else
							{
								_currentLanguage = Language.SpainSpanish;
							}
							break;
						case UnityEngine.SystemLanguage.Turkish:
							_currentLanguage = Language.Turkish;
							break;
						case UnityEngine.SystemLanguage.ChineseSimplified:
						case UnityEngine.SystemLanguage.Chinese:
							// I don't know that this distinction ever really gets handled, here: https://stackoverflow.com/questions/6992506/simplified-vs-traditional-chinese-text-difference
							// We may want to customize our Traditional Chinese -> Simplified Chinese translation...
							_currentLanguage = Language.PRCChinese;
							break;
						case UnityEngine.SystemLanguage.ChineseTraditional:
							_currentLanguage = Language.TaiwanChinese;
							break;
						// Any other system language, Unknown included, falls back to
						// AmericanEnglish.
						default:
							_currentLanguage = Language.AmericanEnglish;
							break;
					}
				}
				return _currentLanguage;
			}
		}

		private static Language _currentLanguage = Language.None;

		public static CultureInfo currentCulture
		{
			get
			{
				if (_currentCulture == null)
				{
					// Reads currentLanguage, so the first culture access also fixes the language.
					// CreateSpecificCulture turns neutral codes such as fr into a specific
					// culture.
					_currentCulture = CultureInfo.CreateSpecificCulture(LanguageToCultureCode(currentLanguage));
				}
				return _currentCulture;
			}
		}

		private static CultureInfo _currentCulture;

		public static System.TimeZoneInfo currentTimeZone
		{
			get
			{
				return System.TimeZoneInfo.Local;
			}
		}

		/// <summary>
		/// Treats the key as a composite format string. With no arguments it is returned as is, so
		/// "{0} coins" stays unchanged, while GetString("{0} coins", 5) gives "5 coins". A key used
		/// with arguments must follow string.Format brace rules, or the call throws
		/// FormatException. The Task completes synchronously.
		/// </summary>
		public static async Task<string> GetString(string key, params object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return key;
			}

			return string.Format(key, args);
		}

		// Not sure if this should be here, but it was convenient to have a static function in here for it
		public static string LanguageToCultureCode(Language language)
		{
			switch (language)
			{
				// None shares en-US with AmericanEnglish, matching the language fallback above.
				case Language.None:
				case Language.AmericanEnglish:
					return "en-US";
				case Language.BritishEnglish:
					return "en-GB";
				case Language.FranceFrench:
					return "fr";
				case Language.CanadaFrench:
					return "fr-CA";
				case Language.Dutch:
					return "nl";
				case Language.Turkish:
					return "tr";
				case Language.Japanese:
					return "ja";
				case Language.Russian:
					return "ru";
				case Language.Arabic:
					return "ar";
				case Language.Italian:
					return "it";
				case Language.German:
					return "de";
				case Language.Korean:
					return "ko";
				case Language.SpainSpanish:
					return "es";
				case Language.LatinAmericaSpanish:
					return "es-MX";
				case Language.TaiwanChinese:
					return "zh-Hant";
				case Language.PRCChinese:
					return "zh-Hans";
				case Language.PortugueseBrazilian:
					return "PT-BR";
				// Only reached for values outside the enum.
				default:
					return null;
			}
		}

		public static bool IsLanguageRTL(Language language)
		{
			// Arabic is the only right-to-left language in the list.
			switch (language)
			{
				case Language.Arabic:
					return true;
				default:
					return false;
			}
		}
	}

}
