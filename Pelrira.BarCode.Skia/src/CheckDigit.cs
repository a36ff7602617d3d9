using System;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// Check digits of the EAN/UPC family and the two Code 93 check characters.
    /// </summary>
    internal class CheckDigit
    {
        /// <summary>
        /// Code 93 characters in value order; the four shift characters are written &lt; &gt; ? !.
        /// </summary>
        private const string Code93Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%<>?!";

        /// <summary>
        /// Modulus 10 with weights 3 and 1 from the right; e.g. "490123456789" gives "4".
        /// </summary>
        internal string Modulus10W3(string code)
        {
            int sum = 0;
            for (int i = 0; i < code.Length; i++)
            {
                int digit = code[code.Length - 1 - i] - '0';
                sum += (i % 2 == 0) ? digit * 3 : digit;
            }
            return ((10 - sum % 10) % 10).ToString();
        }

        /// <summary>
        /// Check digit of a UPC-E code given as number system "0" and six digits: the code is
        /// expanded to its UPC-A form and checked with Modulus10W3. An empty string when the
        /// number system is not 0 or the code is not seven digits.
        /// </summary>
        internal string Modulus10W3_UPC_E(string code)
        {
            if (code.Length != 7 || code[0] != '0') return "";
            for (int i = 0; i < code.Length; i++)
            {
                if (code[i] < '0' || code[i] > '9') return "";
            }
            string d = code.Substring(1, 6);
            string upcA;
            switch (d[5])
            {
                case '0':
                case '1':
                case '2':
                    upcA = "0" + d.Substring(0, 2) + d[5] + "0000" + d.Substring(2, 3);
                    break;
                case '3':
                    upcA = "0" + d.Substring(0, 3) + "00000" + d.Substring(3, 2);
                    break;
                case '4':
                    upcA = "0" + d.Substring(0, 4) + "00000" + d[4];
                    break;
                default:
                    upcA = "0" + d.Substring(0, 5) + "0000" + d[5];
                    break;
            }
            return Modulus10W3(upcA);
        }

        /// <summary>
        /// Code 93 check character: values weighted 1, 2, .. maxWeight (then again from 1) from
        /// the right, summed modulo 47. maxWeight is 20 for the first check character and 15 for
        /// the second.
        /// </summary>
        internal string GetModulus47(string code, int maxWeight)
        {
            int sum = 0;
            for (int i = 0; i < code.Length; i++)
            {
                int value = Code93Chars.IndexOf(code[code.Length - 1 - i]);
                if (value < 0) throw new errCode93BadChar(code.Substring(code.Length - 1 - i, 1));
                sum += value * (i % maxWeight + 1);
            }
            return Code93Chars.Substring(sum % 47, 1);
        }
    }
}
