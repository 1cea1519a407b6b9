namespace DraleFen.JLectorCfdi.UI.WPF.ValueConverters;

/// <summary>Hands the bound values on as one object[] (e.g. the two PasswordBoxes of the users screen).</summary>
internal class MultiValueToArrayConverter : BaseMultiConverter<MultiValueToArrayConverter>
{
	/// <summary>
	/// Clone is a shallow copy. The target gets its own array, but the elements are the same
	/// objects.
	/// </summary>
	public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		=> values.Clone();

	public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		=> throw new NotSupportedException();
}
