using System;
using System.Collections.Generic;
using ZXing;
using ZXing.Datamatrix;
using ZXing.Datamatrix.Encoder;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// DataMatrix (ECC 200) matrix from bytes. The symbol encoding is done by ZXing.Net's
    /// DataMatrix writer; DataMatrix draws the matrix.
    /// </summary>
    internal class DxEncode
    {
        /// <summary>
        /// Symbol sizes of DxCodeSize 0 to 29 as (columns, rows).
        /// </summary>
        private static readonly int[,] Sizes = {
            { 10, 10 }, { 12, 12 }, { 14, 14 }, { 16, 16 }, { 18, 18 }, { 20, 20 }, { 22, 22 }, { 24, 24 },
            { 26, 26 }, { 32, 32 }, { 36, 36 }, { 40, 40 }, { 44, 44 }, { 48, 48 }, { 52, 52 }, { 64, 64 },
            { 72, 72 }, { 80, 80 }, { 88, 88 }, { 96, 96 }, { 104, 104 }, { 120, 120 }, { 132, 132 }, { 144, 144 },
            { 18, 8 }, { 32, 8 }, { 26, 12 }, { 36, 12 }, { 36, 16 }, { 48, 16 } };

        /// <summary>
        /// Cells of RawData per module. DataMatrix always asks for 1, which RawData always is.
        /// </summary>
        internal int ModuleSize = 1;

        /// <summary>
        /// Quiet zone in modules around RawData; DataMatrix always asks for 0.
        /// </summary>
        internal int MarginSize = 0;

        internal DxCodeSize SizeIdxRequest = DxCodeSize.DxSzAuto;

        /// <summary>
        /// The encodation the data starts in; the automatic schemes start in ASCII.
        /// </summary>
        internal DxScheme Scheme = DxScheme.DxSchemeAscii;

        /// <summary>
        /// GS1 data: every byte 232 in the data is an FNC1, the leading one included. Data that
        /// starts with 232 (DataMatrix puts it in front for DxSchemeAsciiGS1) is taken the same way.
        /// </summary>
        internal bool flgGS1 = false;

        /// <summary>
        /// The symbol after EncodeDataMatrixRaw, indexed [x][y]; true is a dark module. Null when
        /// the data does not fit the requested (or any) symbol size.
        /// </summary>
        internal bool[][] RawData;

        internal void EncodeDataMatrixRaw(byte[] data)
        {
            var hints = new Dictionary<EncodeHintType, object>();
            hints[EncodeHintType.MARGIN] = MarginSize;

            SymbolShapeHint shape = SymbolShapeHint.FORCE_NONE;
            if (SizeIdxRequest == DxCodeSize.DxSzAuto) shape = SymbolShapeHint.FORCE_SQUARE;
            else if (SizeIdxRequest == DxCodeSize.DxSzRectAuto) shape = SymbolShapeHint.FORCE_RECTANGLE;
            else if ((int)SizeIdxRequest >= 0)
            {
                var size = new ZXing.Dimension(Sizes[(int)SizeIdxRequest, 0], Sizes[(int)SizeIdxRequest, 1]);
                hints[EncodeHintType.MIN_SIZE] = size;
                hints[EncodeHintType.MAX_SIZE] = size;
            }
            hints[EncodeHintType.DATA_MATRIX_SHAPE] = shape;

            // Each byte goes in as one ISO-8859-1 character, so the symbol carries the bytes as
            // they are.
            bool gs1 = flgGS1 || (data.Length > 0 && data[0] == 232);
            var chars = new List<char>();
            for (int i = 0; i < data.Length; i++)
            {
                if (gs1 && data[i] == 232)
                {
                    // The encoder puts the leading FNC1 in itself and takes GS (29) for the others.
                    if (i > 0) chars.Add((char)29);
                }
                else
                {
                    chars.Add((char)data[i]);
                }
            }
            if (gs1)
            {
                hints[EncodeHintType.DATA_MATRIX_COMPACT] = true;
                hints[EncodeHintType.GS1_FORMAT] = true;
            }
            else if ((int)Scheme > 0 && Scheme != DxScheme.DxSchemeAsciiGS1)
            {
                // DxScheme C40..Base256 are 1..5, the same numbers as ZXing's Encodation.
                hints[EncodeHintType.DATA_MATRIX_DEFAULT_ENCODATION] = (int)Scheme;
            }

            ZXing.Common.BitMatrix matrix;
            try
            {
                matrix = new DataMatrixWriter().encode(new string(chars.ToArray()), BarcodeFormat.DATA_MATRIX, 0, 0, hints);
            }
            catch (ArgumentException ex) when (ex.Message.StartsWith("Can't find a symbol arrangement"))
            {
                // No symbol size (of the requested ones) holds the codewords.
                RawData = null;
                return;
            }

            RawData = new bool[matrix.Width][];
            for (int x = 0; x < matrix.Width; x++)
            {
                RawData[x] = new bool[matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                {
                    RawData[x][y] = matrix[x, y];
                }
            }
        }
    }
}
