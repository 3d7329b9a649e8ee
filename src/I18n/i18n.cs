/*
 * Static shortcuts over the I2 Localization manager: both tr overloads look up a key and fall back
 * to the key itself when there is no translation, and setLocale switches the current language
 * code.
 */
using UnityEngine;
using I2.Loc;

namespace I18n
{

	public class i18n
	{
	
		// Funciones de atajo
		public static string tr(string s)
		{
			string result = I2.Loc.LocalizationManager.GetTranslation(s);
			// A missing translation shows the key with a trailing "!", so an untranslated "Play"
			// appears as "Play!".
			return result == null ? s + "!" : result;
		}
		public static string tr(string s, params object[] args)
		{
			string result = I2.Loc.LocalizationManager.GetTranslation(s);
			if (result == null)
				result = s;
			// On a missing translation, the key itself is the format string, so its placeholders
			// are still filled from args.
			return string.Format(result, args);
		}
		
		// Cambiar el lenguaje actual
		public static void setLocale(string locale)
		{
			I2.Loc.LocalizationManager.CurrentLanguageCode = locale;
		}
		
	}
}
