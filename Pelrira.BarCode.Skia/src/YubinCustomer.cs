/*
 * Encodes a string of digits, hyphens and letters as a row of bars in four shapes, drawn onto a
 * Skia canvas, into a new image that is saved and kept in ImageStream, or into SVG text. Draw
 * stores the code, origin and point size in fields, chooses canvas or image mode from the image
 * path, and calls pDraw. pDraw emits start bars, 20 padded data slots, a mod-19 check group and
 * stop bars through WriteBar. Since those fields carry each call's state and Draw swaps pG and cm
 * for an image draw, one instance serves one drawing at a time. GenerateSVG repeats the encoding
 * on its own at a fixed 96 pixels per inch.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using SkiaSharp;

namespace Pelrira.BarCode.Skia
{
    public class YubinCustomer
    {
        private string pFilePath;
        private System.Xml.XmlTextWriter pSvg;
        /// <summary>
        /// Filled by pDraw in image mode through SaveRotateImage's out parameter, replaced on each
        /// image draw, and null until the first one.
        /// </summary>
        private MemoryStream _imageStream = null;

        /// <summary>
        /// Drawing target: set by the canvas constructor, replaced by a fresh surface for the
        /// length of an image draw, and put back by Draw afterwards.
        /// </summary>
        private MauiGraphics pG = null;
        /// <summary>
        /// pCode, pX, pY and pPoint are written by Draw just before pDraw runs, and read by pDraw
        /// and WriteBar; pPoint scales every size, with 10 giving 0.6 mm wide bars up to 3.6 mm
        /// tall.
        /// </summary>
        private string pCode = "";
        private float pX = 0F;
        private float pY = 0F;
        private float pPoint = 8.5F;
        private float pAngle = 0F;
        private float _scale = 1F;
        /// <summary>
        /// Holds dpi and the two license flags, and CmTo converts centimetres into units for pG;
        /// after an image draw this is the clone Draw took beforehand.
        /// </summary>
        private Common cm = new Common();
        /// <summary>
        /// Extra bar width, one step per unit of about 0.001 cm converted by CmTo; 0 keeps the
        /// nominal width, and negative values narrow the bars.
        /// </summary>
        private float pKuroBarChousei = 0;
        /// <summary>
        /// _imgFilePath is the constructor's default target; pImgFilePath is what the current Draw
        /// uses, with the call's own path taking precedence, and null means drawing on the canvas.
        /// </summary>
        private string _imgFilePath = null;
        private string pImgFilePath = null;

        /// <summary>
        /// The format and back colour are passed to SaveRotateImage, the back colour also fills the
        /// SVG background, and the fore colour paints every bar.
        /// </summary>
        private SKEncodedImageFormat _imgFormat = SKEncodedImageFormat.Png;
        private SKColor _backColor = SKColors.Transparent;
        private SKColor _foreColor = SKColors.Black;

        /// <summary>
        /// Canvas mode: draws go to this canvas at 96 dpi unless a Draw call passes its own image
        /// path.
        /// </summary>
        public YubinCustomer(SKCanvas canvas)
        {
            pG = new MauiGraphics(canvas);
            cm = new Common();
            cm.dpi = 96F;
            _imgFilePath = null;
        }

        /// <summary>
        /// Image mode: no graphics object is kept, so each Draw builds its own surface, at 600 dpi
        /// unless ImgDpi is changed, and saves it in imgFormat.
        /// </summary>
        public YubinCustomer(string imgFilePath, SKEncodedImageFormat imgFormat)
        {
            cm = new Common();
            cm.dpi = 600F;
            _imgFilePath = imgFilePath;
            _imgFormat = imgFormat;
        }

        /// <summary>
        /// Stays in image mode, because the path passed on is not null.
        /// </summary>
        public YubinCustomer(SKEncodedImageFormat imgFormat) : this("", imgFormat)
        {
        }

        public YubinCustomer() : this(SKEncodedImageFormat.Png)
        {
        }

        public SKColor BackColor
        {
            get => _backColor;
            set => _backColor = value;
        }
        
        public SKColor ForeColor
        {
            get => _foreColor;
            set => _foreColor = value;
        }

        public float KuroBarChousei
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        /// <summary>
        /// Second name for the same field as KuroBarChousei; setting either changes both.
        /// </summary>
        public float BlackBarAdjusterByDot
        {
            get => pKuroBarChousei;
            set => pKuroBarChousei = value;
        }

        /// <summary>
        /// For canvas draws this rotates about the left end of the bars' bottom edge; in image mode
        /// it is passed to SaveRotateImage.
        /// </summary>
        public float RotateAngle
        {
            get => pAngle;
            set => pAngle = value;
        }

        internal float DrawScale
        {
            get => _scale;
            set => _scale = value;
        }

        public MemoryStream ImageStream
        {
            get => _imageStream;
            set => _imageStream = value;
        }

        /// <summary>
        /// Empty before any image draw. ToArray copies the whole buffer whatever the position, and
        /// the rewind leaves the stream at its start for callers who read it afterwards.
        /// </summary>
        public string ImageBase64
        {
            get
            {
                if (_imageStream == null)
                {
                    return string.Empty;
                }
                _imageStream.Position = 0;
                byte[] bytes = _imageStream.ToArray();
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Reads and writes cm.dpi directly; an image draw restores the object held before it, so
        /// the 600 fallback for a dpi of 0 does not persist.
        /// </summary>
        public float ImgDpi
        {
            get => cm.dpi;
            set => cm.dpi = value;
        }

        public void Draw(string code, float x, float y, float point)
        {
            Draw(code, x, y, point, null);
        }

        /// <summary>
        /// An empty code or a point of 0 or less returns before anything is drawn. In image mode
        /// the origin is forced to 0,0 because the new surface is sized around the bars. cm and pG
        /// are restored once pDraw returns.
        /// </summary>
        public void Draw(string code, float x, float y, float point, string imgFilePath)
        {
            Common tCm = null;
            MauiGraphics tG = pG;
            pX = x;
            pY = y;
            pCode = code;
            pPoint = point;

            if (pCode == "")
                return;
            if (pPoint <= 0)
                return;

            pImgFilePath = _imgFilePath;
            if (imgFilePath != null)
            {
                pImgFilePath = imgFilePath;
            }

            if (pImgFilePath != null)
            {
                // The clone is taken before the dpi fallback, so restoring it below undoes that
                // change as well.
                tCm = cm.Clone();

                if (cm.dpi == 0F)
                {
                    cm.dpi = 600F;
                }

                pX = 0F;
                pY = 0F;
            }

            pDraw();

            if (pImgFilePath != null) { cm = tCm; pG = tG; }
        }

        /// <summary>
        /// Relies on the fields Draw has just set. Bars go left to right, each moving rX by two bar
        /// widths (a bar plus an equal gap): 2 start, 60 data, 3 check and 2 stop bars, 67 in all.
        /// </summary>
        private void pDraw()
        {
            // Either flag on cm stops the draw with an exception before any surface is made.
            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // Both sizes are in mm. Height is 3.6 mm per 10 points plus y plus a 1 mm margin;
            // width allows 260 bar widths of 0.6 mm each. At point 10 and x, y = 0 this gives 4.6
            // mm by 156 mm. An image turns them into pixels at dpi.
            float hosei = 3.6F * pPoint / 10F + pY + 1F;
            float sizeW = (0.6F * pPoint / 10F) * 260F + pX;

            // ------------------------------------------------------
            // １）イメージを生成する場合
            // ------------------------------------------------------
            if (pImgFilePath != null)
            {
                // CmTo takes centimetres, hence dividing the mm sizes by 10; the surface size is
                // the result truncated to int.
                sizeW = cm.CmTo(pG, sizeW / 10F);
                hosei = cm.CmTo(pG, hosei / 10F);
                pG = new MauiGraphics((int)sizeW, (int)hosei);
            }
            else
            {
                // ------------------------------------------------------
                // ２）カレントのグラフィックスで描画する場合
                // ------------------------------------------------------
                if (pAngle != 0)
                {
                    // 3.6*point/100 cm is the full bar height, 0.36 cm at point 10, so the pivot
                    // sits under the first bar.
                    pG.Rotate(pX, pY + cm.CmTo(pG, 3.6F * pPoint / 100F), pAngle);
                }
            }

            // バーコードの配列
            string[] b4e = new string[] { "144", "114", "132", "312", "123", "141", "321", "213", "231", "411" };
            // No b4i pattern equals a b4e pattern or barYearWeek, so each 3-bar group read back in
            // the check loop matches exactly one entry.
            string[] b4i = new string[] { "324", "342", "234", "432", "243", "423", "441", "111" };
            string hajime = "13";
            string owari = "31";
            string barYearWeek = "414";

            // keta and bt36 line up by index: digits map to b4e, '-' maps to barYearWeek, and A to
            // J, K to T and U to Z map to b4i[0], b4i[1] and b4i[2] followed by a b4e entry.
            // Letters therefore fill two 3-bar slots.
            string keta = "0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string[] bt36 = new string[] { b4e[0], b4e[1], b4e[2], b4e[3], b4e[4], b4e[5], b4e[6], b4e[7], b4e[8], b4e[9], barYearWeek,
                                   b4i[0] + b4e[0], b4i[0] + b4e[1], b4i[0] + b4e[2], b4i[0] + b4e[3], b4i[0] + b4e[4], b4i[0] + b4e[5], b4i[0] + b4e[6], b4i[0] + b4e[7], b4i[0] + b4e[8], b4i[0] + b4e[9],
                                   b4i[1] + b4e[0], b4i[1] + b4e[1], b4i[1] + b4e[2], b4i[1] + b4e[3], b4i[1] + b4e[4], b4i[1] + b4e[5], b4i[1] + b4e[6], b4i[1] + b4e[7], b4i[1] + b4e[8], b4i[1] + b4e[9],
                                   b4i[2] + b4e[0], b4i[2] + b4e[1], b4i[2] + b4e[2], b4i[2] + b4e[3], b4i[2] + b4e[4], b4i[2] + b4e[5] };

            // Check table in check-value order: 0 to 9 are b4e, 10 is barYearWeek, and 11 to 18
            // are b4i, the same numbering the sum loop uses.
            string[] b4chk = new string[] { b4e[0], b4e[1], b4e[2], b4e[3], b4e[4], b4e[5], b4e[6], b4e[7], b4e[8], b4e[9], barYearWeek, 
                                    b4i[0], b4i[1], b4i[2], b4i[3], b4i[4], b4i[5], b4i[6], b4i[7]};

            int i;
            // ToUpper lets lower-case letters through; any other character outside keta throws
            // errYubinBadChar.
            string c = pCode.ToUpper();
            float sW = cm.CmTo(pG, 0.6f * pPoint / 10f / 10f);
            float rX = pX;
            string tDataBarStr = "";

            for (i = 0; i < hajime.Length; i++)
            {
                WriteBar(hajime.Substring(i, 1), rX);
                rX += (sW * 2f);
            }

            // l counts 3-bar slots filled, out of 20; it never passes 20, so tDataBarStr ends
            // exactly 60 characters long.
            int l = 0;

            // 郵コード＋集計チェック記号のバーコード化
            for (int ic = 0; ic < c.Length; ic++)
            {
                string ss = c.Substring(ic, 1);
                int idx = keta.IndexOf(ss);
                if (idx == -1)
                {
                    throw new errYubinBadChar(ss);
                }
                else
                {
                    // At slot 19 a letter has room for only one group, so only its b4i bars are
                    // written and the data ends there.
                    if (l == 19 && bt36[idx].Length > 3)
                    {
                        for (int ib = 0; ib < 3; ib++)
                        {
                            WriteBar(bt36[idx].Substring(ib, 1), rX);
                            rX += sW * 2F;
                            tDataBarStr += bt36[idx].Substring(ib, 1);
                        }
                        l++;
                        break;
                    }
                    else
                    {
                        for (int ib = 0; ib < bt36[idx].Length; ib++)
                        {
                            WriteBar(bt36[idx].Substring(ib, 1), rX);
                            rX += sW * 2F;
                            tDataBarStr += bt36[idx].Substring(ib, 1);
                        }
                        if (bt36[idx].Length <= 3)
                        {
                            l++;
                        }
                        else
                        {
                            l += 2;
                        }
                        // Any input beyond 20 slots is dropped without error.
                        if (l >= 20)
                        {
                            break;
                        }
                    }
                }
            }
            // Pads with b4i[3] up to 20 slots; code "123" gets 17 pads, and "A1" (three slots)
            // also gets 17.
            if (l < 20)
            {
                for (int ib = l; ib < 20; ib++)
                {
                    for (int j = 0; j < b4i[3].Length; j++)
                    {
                        WriteBar(b4i[3].Substring(j, 1), rX);
                        rX += sW * 2F;
                    }
                    tDataBarStr += b4i[3];
                    l++;
                }
            }

            //集計チェック
            int cs = 0;
            // Adds each group's check value. Example: code "1" gives b4e[1], worth 1, plus 19 pads
            // of b4i[3], worth 14 each, so 1 + 266 = 267; 267 % 19 = 1, the index is 18, and
            // b4i[7] is drawn.
            for (int ib = 0; ib < l * 3; ib += 3)
            {
                int k;
                for (k = 0; k < 10; k++)
                {
                    if (tDataBarStr.Substring(ib, 3) == b4e[k])
                    {
                        cs += k;
                        break;
                    }
                }
                // k reaches 10 only when the group matched no b4e entry.
                if (k >= 10)
                {
                    if (tDataBarStr.Substring(ib, 3) == barYearWeek)
                    {
                        cs += 10;
                    }
                    else
                    {
                        for (k = 11; k < 19; k++)
                        {
                            if (tDataBarStr.Substring(ib, 3) == b4i[k - 11])
                            {
                                cs += (k);
                                break;

                            }
                        }
                    }
                }
            }
            // Counts the remainder up to the next multiple of 19; a remainder of 0 would give 19,
            // so it maps back to 0 to stay inside b4chk's 19 entries.
            int sum = 19 - cs % 19;
            if (sum == 19) sum = 0;

            for (i = 0; i < b4chk[sum].Length; i++)
            {
                WriteBar(b4chk[sum].Substring(i, 1), rX);
                rX += sW * 2;
            }

            // 終端バー
            for (i = 0; i < owari.Length; i++)
            {
                WriteBar(owari.Substring(i, 1), rX);
                rX += sW * 2F;
            }

            // 体験版テキスト描画
            Util.DrawRedText(pG, pX, pY);

            // グラフィックス操作終了
            if (pImgFilePath != null)
            {
                // Passes rX, the pen position after the stop bars, as the width rather than
                // sizeW's 260-bar allowance; the encoded image comes back in _imageStream.
                pG.SaveRotateImage(pAngle, pG.Context, (int)rX, (int)hosei, 0F, pImgFilePath, _imgFormat, out _imageStream, _backColor, null);
            }
            else
            {
                // Pairs with the Rotate call above; both happen only when pAngle is not 0.
                if (pAngle != 0)
                    pG.RestoreState();
            }
        }

        // SVGファイルに書き出し
        public void WriteSVG(string code, float x, float y, float point, string filePath)
        {
            // Appends .svg unless the path already ends in .svg or .svgz, in any letter case. An
            // empty or null code still writes the file, with no content.
            string svgContent = GenerateSVG(code, x, y, point);
            
            // ファイルパスの拡張子チェック
            if (!filePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) &&
                !filePath.EndsWith(".svgz", StringComparison.OrdinalIgnoreCase))
            {
                filePath += ".svg";
            }

            // ファイルに書き出し
            System.IO.File.WriteAllText(filePath, svgContent, System.Text.Encoding.UTF8);
        }

        // SVG文字列として取得
        public string WriteSVGToString(string code, float x, float y, float point)
        {
            // Returns the same text WriteSVG saves, without touching the file system.
            return GenerateSVG(code, x, y, point);
        }

        /// <summary>
        /// Works apart from pG, cm.dpi and the Draw fields. A null or empty code returns an empty
        /// string before the license checks. RotateAngle and the bar adjustment are not applied
        /// here. It repeats pDraw's tables and check rules, so a change to the encoding must be
        /// made in both places or the two outputs will differ.
        /// </summary>
        private string GenerateSVG(string code, float x, float y, float point)
        {
            if (string.IsNullOrEmpty(code))
                return string.Empty;

            if (cm.flgDateOut) throw new Exception("試用期間が終了しています。");
            if (cm.flgStopLicense) throw new Exception("ライセンス違反：停止されたライセンスを使用しないでください。");

            // バーコードの配列
            string[] b4e = new string[] { "144", "114", "132", "312", "123", "141", "321", "213", "231", "411" };
            string[] b4i = new string[] { "324", "342", "234", "432", "243", "423", "441", "111" };
            string hajime = "13";
            string owari = "31";
            string barYearWeek = "414";

            string keta = "0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string[] bt36 = new string[] { b4e[0], b4e[1], b4e[2], b4e[3], b4e[4], b4e[5], b4e[6], b4e[7], b4e[8], b4e[9], barYearWeek,
                                   b4i[0] + b4e[0], b4i[0] + b4e[1], b4i[0] + b4e[2], b4i[0] + b4e[3], b4i[0] + b4e[4], b4i[0] + b4e[5], b4i[0] + b4e[6], b4i[0] + b4e[7], b4i[0] + b4e[8], b4i[0] + b4e[9],
                                   b4i[1] + b4e[0], b4i[1] + b4e[1], b4i[1] + b4e[2], b4i[1] + b4e[3], b4i[1] + b4e[4], b4i[1] + b4e[5], b4i[1] + b4e[6], b4i[1] + b4e[7], b4i[1] + b4e[8], b4i[1] + b4e[9],
                                   b4i[2] + b4e[0], b4i[2] + b4e[1], b4i[2] + b4e[2], b4i[2] + b4e[3], b4i[2] + b4e[4], b4i[2] + b4e[5] };

            string[] b4chk = new string[] { b4e[0], b4e[1], b4e[2], b4e[3], b4e[4], b4e[5], b4e[6], b4e[7], b4e[8], b4e[9], barYearWeek, 
                                    b4i[0], b4i[1], b4i[2], b4i[3], b4i[4], b4i[5], b4i[6], b4i[7]};

            string c = code.ToUpper();

            // mm から 96dpi のピクセルへ換算
            float barHeightInch = (0.6f * point / 10f) * 96f / 25.4f;
            // barHeightInch above holds the bar width, not a height. At point 10 the sizes are:
            // width 2.27 px, full 13.61 px, short 4.54 px.
            float barHeightFull = (3.6f * point / 10f) * 96f / 25.4f;
            float barHeightShort = (1.2f * point / 10f) * 96f / 25.4f;
            // Mid is the average of full and short (9.07 px at point 10); full minus mid then
            // equals short, 1.2 mm, so shapes 3 and 4 start one short height down.
            float barHeightMid = barHeightFull / 2f + barHeightShort / 2f;

            // SVGの描画高さ
            float svgHeight = (3.6f * point / 10f) * 96f / 25.4f; // 1行だけなので単純に

            string barColor = Util.ColorToSvgString(_foreColor);

            // バー構成文字列の生成
            System.Text.StringBuilder barStr = new System.Text.StringBuilder();
            barStr.Append(hajime); // 開始バー

            int l = 0;
            string tDataBarStr = "";
            for (int ic = 0; ic < c.Length; ic++)
            {
                string ss = c.Substring(ic, 1);
                int idx = keta.IndexOf(ss);
                if (idx == -1)
                    throw new errYubinBadChar(ss);

                if (l == 19 && bt36[idx].Length > 3)
                {
                    barStr.Append(bt36[idx].Substring(0, 3));
                    tDataBarStr += bt36[idx].Substring(0, 3);
                    l++;
                    break;
                }

                barStr.Append(bt36[idx]);
                tDataBarStr += bt36[idx];

                if (bt36[idx].Length <= 3)
                    l++;
                else
                    l += 2;

                if (l >= 20) break;
            }

            // 足りない場合はパディング
            if (l < 20)
            {
                for (int i = l; i < 20; i++)
                {
                    barStr.Append(b4i[3]);
                    tDataBarStr += b4i[3];
                    l++;
                }
            }

            // チェックディジット算出
            int cs = 0;
            for (int i = 0; i < l * 3; i += 3)
            {
                int val = -1;
                for (int j = 0; j < 10; j++)
                {
                    if (tDataBarStr.Substring(i, 3) == b4e[j])
                    {
                        cs += j;
                        val = j;
                        break;
                    }
                }
                if (val == -1)
                {
                    if (tDataBarStr.Substring(i, 3) == barYearWeek)
                    {
                        cs += 10;
                    }
                    else
                    {
                        for (int j = 11; j < 19; j++)
                        {
                            if (tDataBarStr.Substring(i, 3) == b4i[j - 11])
                            {
                                cs += j;
                                break;
                            }
                        }
                    }
                }
            }
            int sum = 19 - cs % 19;
            if (sum == 19) sum = 0;

            barStr.Append(b4chk[sum]);
            barStr.Append(owari); // 終端

            string trimmed = barStr.ToString();

            // 文字列長から必要な横幅を算出して offWidth 的に調整
            float dynamicSvgWidth = trimmed.Length * barHeightInch * 2;
            // Each of the 67 bars takes two bar widths, about 304 px at point 10, plus x; the
            // height is the full bar height plus y, with no margin under the bars.
            float actualDrawWidth = x + dynamicSvgWidth;
            float actualDrawHeight = y + svgHeight;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // InvariantCulture keeps a dot as the decimal separator in every locale, as SVG
            // numbers need.
            sb.AppendFormat(CultureInfo.InvariantCulture, "<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" width=\"{0}\" height=\"{1}\" viewBox=\"0 0 {0} {1}\">\n", actualDrawWidth, actualDrawHeight);

            string bkColor = Util.ColorToSvgString(_backColor);
            // The background spans the whole view box, including the x and y offset area.
            sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"0\" y=\"0\" width=\"{0}\" height=\"{1}\" fill=\"{2}\"/>\n", actualDrawWidth, actualDrawHeight, bkColor);

            float barX = x;

            for (int i = 0; i < trimmed.Length; i++)
            {
                string val = trimmed.Substring(i, 1);

                float drawY = 0f, drawH = 0f;
                // At point 10, below y: 1 spans 0 to 3.6 mm, 2 spans 0 to 2.4 mm, 3 spans 1.2 to
                // 3.6 mm, and 4 spans 1.2 to 2.4 mm; any other character leaves a zero-height
                // rect.
                switch (val)
                {
                    case "1": drawY = y; drawH = barHeightFull; break;
                    case "2": drawY = y; drawH = barHeightMid; break;
                    case "3": drawY = y + (barHeightFull - barHeightMid); drawH = barHeightMid; break;
                    case "4": drawY = y + (barHeightFull - barHeightMid); drawH = barHeightShort; break;
                }

                float barWidth = barHeightInch;

                sb.AppendFormat(CultureInfo.InvariantCulture, "  <rect x=\"{0}\" y=\"{1}\" width=\"{2}\" height=\"{3}\" fill=\"{4}\"/>\n",
                    barX, drawY, barWidth, drawH, barColor);

                barX += barWidth * 2f; // 2倍で配置
            }

            // 体験版テキスト: baseline on the foot of the bars, so it lies over them inside the view box
            string trialText = Util.GetTrialTextSvgElement(x, y + svgHeight);
            sb.Append(trialText);

            sb.AppendLine("</svg>");

            return sb.ToString();
        }

        /// <summary>
        /// Draws the same four shapes as the SVG, in drawing units via CmTo, with y measured from
        /// pY. The width is the nominal 0.6*point/100 cm plus pKuroBarChousei steps. pDraw's pen
        /// step leaves the adjustment out, so a positive value narrows the gaps instead of moving
        /// the bars.
        /// </summary>
        private void WriteBar(string val, float xPos)
        {
            float val3 = cm.CmTo(pG, 3.6F * pPoint / 10F / 10F);
            float val1_2 = cm.CmTo(pG, 1.2F * pPoint / 10F / 10F);
            float val2_3 = (val3 / 2F) + (val1_2 / 2F);

            float WD = cm.CmTo(pG, 0.6F * pPoint / 10F / 10F);

            float DrawY = 0;
            float DrawH = 0;

            switch (val)
            {
                case "1":
                    DrawY = pY;
                    DrawH = val3;
                    break;
                case "2":
                    DrawY = pY;
                    DrawH = val2_3;
                    break;
                case "3":
                    DrawY = pY + (val3 - val2_3);
                    DrawH = val2_3;
                    break;
                case "4":
                    DrawY = pY + (val3 - val2_3);
                    DrawH = val1_2;
                    break;
            }

            float ratioLineWidth = 1F;
            float adjustValue = cm.CmTo(pG, 0.0009999999f);

            pG.FillRectangle(_foreColor, new RectangleF(xPos, DrawY, (WD * ratioLineWidth) + (adjustValue * pKuroBarChousei), DrawH));
        }

        #region "// -- ネイティブWindows表示非対応 -- //> ForDotNetCore <"

        private void WriteBarSvg(string val, float xPos)
        {
            float val3 = cm.CmTo(pG, 3.6F * pPoint / 10F / 10F);
            float val1_2 = cm.CmTo(pG, 1.2F * pPoint / 10F / 10F);
            float val2_3 = (val3 / 2F) + (val1_2 / 2F);

            float WD = cm.CmTo(pG, 0.6F * pPoint / 10F / 10F);

            float DrawY = 0;
            float DrawH = 0;

            switch (val)
            {
                case "1":
                    DrawY = pY;
                    DrawH = val3;
                    break;
                case "2":
                    DrawY = pY;
                    DrawH = val2_3;
                    break;
                case "3":
                    DrawY = pY + (val3 - val2_3);
                    DrawH = val2_3;
                    break;
                case "4":
                    DrawY = pY + (val3 - val2_3);
                    DrawH = val1_2;
                    break;
            }

            float adjustValue = cm.CmTo(pG, 0.0009999999f);

            //垂直線　１ドット
            for (float x = 0; x < WD; x += adjustValue)
            {
                pSvg.WriteStartElement("line");
                pSvg.WriteAttributeString(PmSvgAttr.StartX.Name, (xPos + x).ToString() + "mm");
                pSvg.WriteAttributeString(PmSvgAttr.StartY.Name, DrawY.ToString() + "mm");
                pSvg.WriteAttributeString(PmSvgAttr.EndX.Name, (xPos + x).ToString() + "mm");
                pSvg.WriteAttributeString(PmSvgAttr.EndY.Name, (DrawY + DrawH).ToString() + "mm");
                pSvg.WriteAttributeString(PmSvgAttr.Color.Name, "black");
                pSvg.WriteAttributeString(PmSvgAttr.LineWidth.Name, adjustValue.ToString() + "mm");
                pSvg.WriteEndElement();
            }
        }
        #endregion
    }
}
