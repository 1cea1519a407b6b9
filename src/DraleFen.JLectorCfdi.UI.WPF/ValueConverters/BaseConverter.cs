/*
 * Base for single-value WPF converters that can be written directly in XAML as markup extensions,
 * with every use of a given T sharing one lazily created instance.
 */
using System.Windows.Data;
using System.Windows.Markup;

namespace DraleFen.JLectorCfdi.UI.WPF.ValueConverters;

internal abstract class BaseConverter<T> : MarkupExtension, IValueConverter
	where T : class, new()
{
	private static readonly Lazy<T> _instance = new(() => new T());

	public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		;

	public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		;

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		// Returns the shared T instance rather than this object.
		return _instance.Value;
	}
}
