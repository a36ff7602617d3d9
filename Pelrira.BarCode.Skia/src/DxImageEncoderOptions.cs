/*
 * Holds the settings for one DataMatrix encode: margin, module size, scheme, size index, colours
 * and text encoding, each a plain property over a private field. DataMatrix builds a fresh
 * instance for each encode, fills in Encoding, SizeIdx and Scheme, then passes it to
 * GetRawDataAndSetEncoding.
 */
using SkiaSharp;
namespace Pelrira.BarCode.Skia
{
    // internal被修飾子 が付いているメンバは、外部の利用可能なメンバではありません
    internal class DxImageEncoderOptions
    {
        private int __MarginSize;
        private int __ModuleSize;
        private DxScheme __Scheme;
        private DxCodeSize __SizeIdx;
        private SKColor __ForeColor;
        private SKColor __BackColor;
        private System.Text.Encoding __Encoding;
        /// <summary>
        /// The defaults are automatic size, ASCII scheme and UTF-8. A byte-array encode sets no
        /// scheme, so it reads DxSchemeAscii from here.
        /// </summary>
        public DxImageEncoderOptions()
        {
            BackColor = SKColors.White;
            ForeColor = SKColors.Black;
            SizeIdx = DxCodeSize.DxSzAuto;
            Scheme = DxScheme.DxSchemeAscii;
            ModuleSize = 5;
            MarginSize = 10;
            Encoding = System.Text.Encoding.UTF8;
        }
        public int MarginSize
        {
            get { return __MarginSize; }
            set { __MarginSize = value; }
        }
        public int ModuleSize
        {
            get { return __ModuleSize; }
            set { __ModuleSize = value; }
        }
        /// <summary>
        /// GetRawDataAndSetEncoding reads this to decide whether to add a leading 232 byte. It sets
        /// this to DxSchemeAsciiGS1 when the text starts with {FNC1}.
        /// </summary>
        public DxScheme Scheme
        {
            get { return __Scheme; }
            set { __Scheme = value; }
        }
        public DxCodeSize SizeIdx
        {
            get { return __SizeIdx; }
            set { __SizeIdx = value; }
        }
        public SKColor ForeColor
        {
            get { return __ForeColor; }
            set { __ForeColor = value; }
        }
        public SKColor BackColor
        {
            get { return __BackColor; }
            set { __BackColor = value; }
        }
        public System.Text.Encoding Encoding
        {
            get { return __Encoding; }
            set { __Encoding = value; }
        }
    }
}
