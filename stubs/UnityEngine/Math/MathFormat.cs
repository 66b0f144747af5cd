// Stand-in helper for Unity's maths ToString (stubs/UnityEngine): fixed-point formats round half away from zero, as Unity's Mono runtime does.
using System;
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFormat
    {
        internal static string F(float value, string format)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (!string.IsNullOrEmpty(format) && (format[0] == 'F' || format[0] == 'f') && !float.IsNaN(value) && Math.Abs(value) < 1e27f)
            {
                return ((decimal)value).ToString(format, c);
            }
            return value.ToString(format, c);
        }
    }
}
