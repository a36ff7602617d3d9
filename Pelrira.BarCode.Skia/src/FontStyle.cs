/*
 * Flag style values: Bold and Italic are separate bits, BoldItalic combines them, and Regular is
 * neither.
 */
using System;

namespace Pelrira.BarCode.Skia
{
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = Bold | Italic
    }
}
