using System;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// Settings and helpers every barcode class keeps one instance of: the output resolution, the
    /// unit conversions at that resolution and the licence flags.
    /// </summary>
    internal class Common
    {
        /// <summary>
        /// Resolution used to turn cm and points into pixels of the drawing surface.
        /// </summary>
        internal float dpi = 96.0f;

        /// <summary>
        /// Trial period over. The source holds no expiry date, so this stays false.
        /// </summary>
        internal bool flgDateOut = false;

        /// <summary>
        /// Licence on the stop list. The source holds no stop list, so this stays false.
        /// </summary>
        internal bool flgStopLicense = false;

        /// <summary>
        /// A copy, so that a dpi forced for one image output can be put back afterwards.
        /// </summary>
        internal Common Clone()
        {
            return (Common)this.MemberwiseClone();
        }

        /// <summary>
        /// cm to pixels at dpi; e.g. 2.54 cm at 96 dpi gives 96.
        /// </summary>
        internal float CmTo(MauiGraphics g, float value)
        {
            return value / 2.54f * dpi;
        }

        /// <summary>
        /// Points to pixels at dpi; e.g. 72 pt at 96 dpi gives 96.
        /// </summary>
        internal float PointTo(MauiGraphics g, float value)
        {
            return value / 72.0f * dpi;
        }

        /// <summary>
        /// Pixels at dpi to cm; e.g. 96 pixels at 96 dpi gives 2.54.
        /// </summary>
        internal float ToCm(MauiGraphics g, float value)
        {
            return value / dpi * 2.54f;
        }

        /// <summary>
        /// True for a non-empty string of digits only (no sign, point or spaces).
        /// </summary>
        internal bool IsNumeric(string str)
        {
            double result;
            return double.TryParse(str, System.Globalization.NumberStyles.None, null, out result);
        }

        /// <summary>
        /// A row of modules ("1" dark, "0" light) to run lengths, one digit per run, starting with
        /// a dark run; a row that starts light gets a dark run of 0. E.g. "1100010" gives "2311".
        /// </summary>
        internal string bin2pat(string bin)
        {
            System.Text.StringBuilder pattern = new System.Text.StringBuilder();
            char current = '1';
            int len = 0;
            for (int i = 0; i < bin.Length; i++)
            {
                if (bin[i] == current)
                {
                    len++;
                }
                else
                {
                    pattern.Append((char)('0' + len));
                    current = bin[i];
                    len = 1;
                }
            }
            pattern.Append((char)('0' + len));
            return pattern.ToString();
        }
    }
}
