using System;
using System.Globalization;
using System.Text;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// Utility class that converts from one type to another
    /// </summary>
    internal static class Conversions
    {
        // convert an object to double, handling localization variations
        public static double ToDouble(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is double)
            {
                return (double)value;
            }
            if (value is string)
            {
                string s = (string)value;
                // Whitespace-only text counts as 0 rather than failing.
                if (s.Trim().Length == 0)
                {
                    return 0;
                }
                // Try current culture first
                double result;
                // NumberStyles.Any accepts thousands separators, so "1,5" under an en-US culture
                // parses as 15. The invariant fallback is reached only when the current culture
                // rejects the text.
                if (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
                {
                    return result;
                }
                // Fallback to invariant
                if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
                throw new InvalidCastException("Cannot convert '" + s + "' to Double.");
            }
            if (value is int)                return (int)value;
            if (value is long)               return (long)value;
            if (value is float)              return (float)value;
            if (value is decimal)            return (double)(decimal)value;
            if (value is byte)               return (byte)value;
            if (value is short)              return (short)value;
            if (value is uint)               return (uint)value;
            if (value is ulong)              return (ulong)value;
            if (value is ushort)             return (ushort)value;
            if (value is sbyte)              return (sbyte)value;
            // True maps to -1, following the VB convention, not to 1.
            if (value is bool)               return (bool)value ? -1 : 0;

            // Fallback for IConvertible
            try
            {
                // Non-IConvertible values, and values Convert rejects, end up in the
                // InvalidCastException below.
                return Convert.ToDouble(value);
            }
            catch
            {
                throw new InvalidCastException("Cannot convert" + value.GetType().Name + " to Double.");
            }
        }



        /// <summary>
        /// Converts any object (e.g., from DBNull.Value) to its string representation.
        /// </summary>
        /// <param name="value">The object to convert.</param>
        /// <returns>A string representation of the value, handling common types.</returns>
        public static string ToString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Handle DBNull (common from database)
            if (value is DBNull)
            {
                return string.Empty;
            }

            // Handle string directly (no conversion needed, but preserve)
            if (value is string)
            {
                return (string)value;
            }

            // Handle byte[] (e.g., blob data from DB)
            if (value is byte[])
            {
                // ASCII decoding replaces bytes above 0x7F with '?' instead of failing.
                byte[] bytes = (byte[])value;
                try
                {
                    // Decode as ASCII
                    return Encoding.ASCII.GetString(bytes);
                }
                catch
                {
                    // Fallback: empty string if not decodable
                    return string.Empty;
                }
            }

            // Handle char[] (array of characters)
            if (value is char[])
            {
                char[] charArray = (char[])value;
                return new string(charArray);
            }

            // Handle DateTime with formatting
            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                return dt.ToString(CultureInfo.CurrentCulture);
            }

            // Handle boolean with specific formatting
            if (value is bool)
            {
                // Fixed English words are used here, whatever the current culture.
                return (bool)value ? "True" : "False";
            }

            // Handle numbers with culture-specific formatting
            if (value is IConvertible)
            {
                try
                {
                    // Use CurrentCulture for number formatting
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
                }
                catch
                {
                    // If conversion fails, fall back to ToString()
                }
            }

            // Final fallback: use ToString() for any other types
            return value.ToString();
        }


        /// <summary>
        /// This floors toward negative infinity, so -2.5 gives -3 and 2.9 gives 2.
        /// </summary>
        public static int Int(double number)
        {
            // VB.NET Int() behavior: floor
            return (int)Math.Floor(number);
        }

        public static int Int(decimal number)
        {
            return (int)Math.Floor(number);
        }

        public static int Int(float number)
        {
            return (int)Math.Floor((double)number);
        }

        public static int Int(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return 0;
            }
            if (double.TryParse(number, out double result))
            {
                return Int(result);
            }
            throw new FormatException("'" + number + "' is not a valid number.");
        }

        // Accept object (e.g., from DBNull or boxed types)
        public static int Int(object number)
        {
            if (number == null)
            {
                return 0;
            }
            if (number is double d)
            {
                return Int(d);
            }
            if (number is decimal dec)
            {
                return Int(dec);
            }
            if (number is float f)
            {
                return Int(f);
            }
            if (number is string s)
            {
                return Int(s);
            }

            // Try to convert other types (int, long, byte, etc.)
            try
            {
                // Other numeric types go through double and then floor. A long beyond double
                // precision may lose low digits.
                return Int(Convert.ToDouble(number));
            }
            catch
            {
                throw new InvalidCastException("Cannot convert " + number.GetType().Name + " to an integer.");
            }
        }
    }
}
