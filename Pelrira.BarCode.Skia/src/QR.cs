using System;
using System.Collections.Generic;
using ZXing;
using ZXing.QrCode.Internal;

namespace Pelrira.BarCode.Skia
{
    /// <summary>
    /// QR Code matrix from bytes. The symbol encoding (mode, version, error correction, masking)
    /// is done by ZXing.Net's QR encoder; QRCode draws the matrix.
    /// </summary>
    internal class QR
    {
        /// <summary>
        /// QR version: 0 picks the smallest version that holds the data, 1 to 40 ask for that
        /// version (QRCode.Version is cast to this type).
        /// </summary>
        internal enum QRVersions
        {
            Automatic = 0
        }

        /// <summary>
        /// Error correction levels L, M, Q and H.
        /// </summary>
        internal enum QRECCRates
        {
            Low7Percent,
            Medium15Percent,
            Quality25Percent,
            HighQuality30Percent
        }

        /// <summary>
        /// "N" numeric, "A" alphanumeric or "B" byte. The encoder takes the most compact of
        /// these modes that holds the data, so numeric or alphanumeric data asked for as "B" reads
        /// back the same.
        /// </summary>
        internal string EncodeMode = "B";

        internal QRVersions QRSetVersion = QRVersions.Automatic;

        internal QRECCRates QRSetECCRate = QRECCRates.Medium15Percent;

        /// <summary>
        /// The symbol after MakeArr, indexed [x][y]; true is a dark module. No quiet zone.
        /// </summary>
        internal bool[][] patt;

        /// <summary>
        /// Encodes the bytes into patt. Data longer than the chosen version holds raises
        /// errQRCodeOverLength.
        /// </summary>
        internal void MakeArr(byte[] data)
        {
            ErrorCorrectionLevel level = ErrorCorrectionLevel.M;
            switch (QRSetECCRate)
            {
                case QRECCRates.Low7Percent: level = ErrorCorrectionLevel.L; break;
                case QRECCRates.Quality25Percent: level = ErrorCorrectionLevel.Q; break;
                case QRECCRates.HighQuality30Percent: level = ErrorCorrectionLevel.H; break;
            }

            // Each byte goes in as one ISO-8859-1 character, so the symbol carries the bytes as
            // they are, whatever text encoding made them.
            char[] chars = new char[data.Length];
            for (int i = 0; i < data.Length; i++) chars[i] = (char)data[i];

            var hints = new Dictionary<EncodeHintType, object>();
            hints[EncodeHintType.CHARACTER_SET] = "ISO-8859-1";
            // No ECI: the bytes are not ISO-8859-1 text, and a reader takes the text encoding
            // from the bytes or its own setting, as it does for symbols without ECI.
            hints[EncodeHintType.DISABLE_ECI] = true;
            if ((int)QRSetVersion > 0) hints[EncodeHintType.QR_VERSION] = (int)QRSetVersion;

            ZXing.QrCode.Internal.QRCode code;
            try
            {
                code = Encoder.encode(new string(chars), level, hints);
            }
            catch (WriterException ex)
            {
                throw new errQRCodeOverLength(ex);
            }

            ByteMatrix matrix = code.Matrix;
            patt = new bool[matrix.Width][];
            for (int x = 0; x < matrix.Width; x++)
            {
                patt[x] = new bool[matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                {
                    patt[x][y] = matrix[x, y] == 1;
                }
            }
        }
    }
}
