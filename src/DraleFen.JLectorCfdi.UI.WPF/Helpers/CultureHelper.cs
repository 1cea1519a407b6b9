/*
 * Sets Mexican Spanish as the culture. SetNormalCultureInfo changes only the calling thread.
 * SetCustomCultureInfo sets the default for new threads, changes the long and short date patterns
 * to year-month-day and time, and overrides WPF Language metadata so bindings format with that
 * language. It must run at most once per process, since overriding metadata twice for the same
 * type throws.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Globalization;
using System.Threading;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

internal static class CultureHelper
{
	public static void SetNormalCultureInfo()
	{
		Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
	}

	public static void SetCustomCultureInfo()
	{
		// Set the default culture for the application
		CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-MX");
		// Both defaults get new writable instances, so their DateTimeFormat can be changed below.
		CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-MX");

		// The "d" and "D" formats then both give a year-month-day value with a T and hours,
		// minutes and seconds. Without the UI culture lines, only one of the two cultures would
		// change.
		CultureInfo.DefaultThreadCurrentCulture.DateTimeFormat.LongDatePattern = "yyyy-MM-ddTHH:mm:ss";
		CultureInfo.DefaultThreadCurrentCulture.DateTimeFormat.ShortDatePattern = "yyyy-MM-ddTHH:mm:ss";
		CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.LongDatePattern = "yyyy-MM-ddTHH:mm:ss";
		CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortDatePattern = "yyyy-MM-ddTHH:mm:ss";

		// Get the IETF language tag
		XmlLanguage language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);

		// Override language metadata for all FrameworkElements
		FrameworkElement.LanguageProperty.OverrideMetadata(
			typeof(FrameworkElement),
			new FrameworkPropertyMetadata(language)
		);

		// Override language metadata for TextElements
		FrameworkContentElement.LanguageProperty.OverrideMetadata(
			typeof(TextElement),
			new FrameworkPropertyMetadata(language)
		);
	}
}
