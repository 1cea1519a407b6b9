using System.Windows.Data;
using System.Windows.Markup;

namespace DraleFen.JLectorCfdi.UI.WPF.ValueConverters;

internal abstract class BaseMultiConverter<T> : MarkupExtension, IMultiValueConverter
 where T : class, new()
{
 /// <summary>
 /// One instance per closed type T, built on the first ProvideValue call and then shared by every
 /// markup use; Lazy's default mode makes that first creation thread-safe.
 /// </summary>
 private static readonly Lazy<T> _instance = new(() => new T());

 /// <summary>
 /// Converts <paramref name="values"/> array of objects to an <see cref="object"/> value.
 /// </summary>
 /// <param name="values">Value produced by target's binding source.</param>
 /// <param name="targetType">Target's data converted type.</param>
 /// <param name="parameter">Converter parameter passed to converter.</param>
 /// <param name="culture">Object operation culture.</param>
 /// <returns>An <see cref="object"/> value that is converted from the binding source.</returns>
 public abstract object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);

 /// <summary>
 /// Converts target's object values to source's binding properties.
 /// </summary>
 /// <param name="value">Value produced by target's binding source.</param>
 /// <param name="targetTypes">Target's data converted types collection.</param>
 /// <param name="parameter">Converter parameter passed to converter.</param>
 /// <param name="culture">Object operation culture.</param>
 /// <returns>An array of binding data converted <see cref="object"/> values.</returns>
 public abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture);

 public override object ProvideValue(IServiceProvider serviceProvider)
 {
  // Returns the shared T, not this object, so T itself must implement IMultiValueConverter for the
  // binding to accept it.
  return _instance.Value;
 }
}
