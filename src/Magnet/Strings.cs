using System;

namespace Magnet.Utilities.Strings
{
    internal static class StringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            return text.IndexOf(value, comparison) >= 0;
        }
    }
}
