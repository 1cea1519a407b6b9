namespace DraleFen.JLectorCfdi.UI.WPF.ValueConverters;
internal class IntToTextConverter : BaseConverter<IntToTextConverter>
{
    /// <summary>
    /// Converts an int to its formatted text.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // The cast throws if the bound value is not a boxed int, null included.
        int intValue = (int)value;

        // Zero returns a bare "0", without the two leading spaces that the positive format section
        // would add.
        if (intValue == 0)
        {
            return "0";
        }

        // Positives get two leading spaces and negatives get parentheses with no minus sign, e.g.
        // 1234 gives "  1,234" and -1234 gives " (1,234)". Separators follow the current culture.
        string format = "  #,##0; (#,##0)";

        return intValue.ToString(format);
    }

    /// <summary>
    /// Converts text to a decimal number.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Parsing uses the current culture, and null text makes TryParse fail.
        if (decimal.TryParse((string)value, out decimal decimalNumber))
        {
            return decimalNumber;
        }

        return "0";
    }
}
