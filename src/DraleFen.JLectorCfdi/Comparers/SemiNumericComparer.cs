/*
 * Orders strings so that those parsing as 32-bit integers come first, ordered by value, and all
 * others follow, ordered case-insensitively with the invariant culture.
 */
using System.Globalization;

namespace DraleFen.JLectorCfdi.Comparers;

public class SemiNumericComparer : IComparer<string>
{
    public static bool IsNumeric(string value)
    {
        return int.TryParse(value, out _);
    }

    public int Compare(string s1, string s2)
    {
        var isNumericS1 = IsNumeric(s1);

        var isNumericS2 = IsNumeric(s2);

        if (isNumericS1 && isNumericS2)
        {
            var i1 = Convert.ToInt32(s1);
            var i2 = Convert.ToInt32(s2);

            if (i1 > i2)
            {
                return 1;
            }

            if (i1 < i2)
            {
                return -1;
            }

            return 0;
        }

        // With only one side numeric, the integer string sorts first, e.g. "10" before "abc".
        if (isNumericS1)
        {
            return -1;
        }

        if (isNumericS2)
        {
            return 1;
        }

        return string.Compare(s1, s2, true, CultureInfo.InvariantCulture);
    }
}
