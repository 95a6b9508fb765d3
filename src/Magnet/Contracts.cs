using System;

namespace Magnet.Contracts
{
    /// <summary>
    /// Argument checks that throw when a required value is missing.
    /// </summary>
    internal static class Contract
    {
        public static void RequireNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void RequireNotNullOrEmpty(string text, string name)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("Value must not be null or empty.", name);
            }
        }
    }
}
