/*
 * Defines a closed set of attribute names for drawing settings. The private constructor means the
 * static readonly fields are the only instances, each wrapping one string exposed through Name.
 * Names mix SVG spellings such as stroke-width and text-anchor with PascalCase names for barcode,
 * QR, PDF417, DataMatrix, text and shadow settings. Equals and the equality operators are not
 * overridden, so two fields compare equal only when they are the same object, even when they carry
 * the same string.
 */
using System;
using System.Runtime.Serialization.Formatters;

namespace Postal.BarCode
{
    //=============================================================================
/// <summary>
/// 各種属性名 
/// </summary>
//=============================================================================
    class DrawingAttribute
    {

        // SVG属性 
        internal static readonly DrawingAttribute Id = new DrawingAttribute("id"); 

        /// <summary>
        /// Width and WidthValue both carry width, as Height and HeightValue both carry height. Each
        /// pair is two separate objects, so reference comparisons must use the same field on both
        /// sides.
        /// </summary>
        internal static readonly DrawingAttribute Width = new DrawingAttribute("width");
        internal static readonly DrawingAttribute Height = new DrawingAttribute("height");
        /// <summary>
        /// Line endpoint names in SVG spelling: x1, y1, x2 and y2.
        /// </summary>
        internal static readonly DrawingAttribute X1 = new DrawingAttribute("x1");
        internal static readonly DrawingAttribute Y1 = new DrawingAttribute("y1");
        internal static readonly DrawingAttribute X2 = new DrawingAttribute("x2");
        internal static readonly DrawingAttribute Y2 = new DrawingAttribute("y2");
        internal static readonly DrawingAttribute Stroke = new DrawingAttribute("stroke");
		/// <summary>
		/// The name uses the hyphenated SVG form stroke-dasharray, while the field uses the
		/// PascalCase form.
		/// </summary>
		internal static readonly DrawingAttribute StrokeDashArray = new DrawingAttribute("stroke-dasharray");

        /// <summary>
        /// Cx and Cy carry the SVG centre names cx and cy, next to the plain x and y.
        /// </summary>
        internal static readonly DrawingAttribute X = new DrawingAttribute("x");
        internal static readonly DrawingAttribute Cx = new DrawingAttribute("cx");
        internal static readonly DrawingAttribute Y = new DrawingAttribute("y");
        internal static readonly DrawingAttribute Cy = new DrawingAttribute("cy");
        internal static readonly DrawingAttribute WidthValue = new DrawingAttribute("width");
        /// <summary>
        /// stroke-width is another hyphenated SVG name.
        /// </summary>
        internal static readonly DrawingAttribute StrokeWidth = new DrawingAttribute("stroke-width");
        internal static readonly DrawingAttribute HeightValue = new DrawingAttribute("height");
        internal static readonly DrawingAttribute Transform = new DrawingAttribute("transform");
        /// <summary>
        /// Fill and FillColor share the string fill but, like the width pair, are distinct objects.
        /// </summary>
        internal static readonly DrawingAttribute Fill = new DrawingAttribute("fill");
        internal static readonly DrawingAttribute FillColor = new DrawingAttribute("fill");
        /// <summary>
        /// From here, names are mostly PascalCase, with text, text-anchor, rx and ry kept in lower
        /// case.
        /// </summary>
        internal static readonly DrawingAttribute Density = new DrawingAttribute("Density");
        internal static readonly DrawingAttribute Text = new DrawingAttribute("text");
        internal static readonly DrawingAttribute Elastic = new DrawingAttribute("Elastic");
        internal static readonly DrawingAttribute OutLineWidth = new DrawingAttribute("OutLineWidth");
        internal static readonly DrawingAttribute OutLineColor = new DrawingAttribute("OutLineColor");
        internal static readonly DrawingAttribute TextAnchor = new DrawingAttribute("text-anchor");
        internal static readonly DrawingAttribute Reverse = new DrawingAttribute("Reverse");
        /// <summary>
        /// R is a single capital letter, while Rx and Ry carry the lower-case rx and ry.
        /// </summary>
        internal static readonly DrawingAttribute R = new DrawingAttribute("R");
        internal static readonly DrawingAttribute Rx = new DrawingAttribute("rx");
        internal static readonly DrawingAttribute Ry = new DrawingAttribute("ry");
        /// <summary>
        /// TL, TR, BL and BR are two-letter names kept as written.
        /// </summary>
        internal static readonly DrawingAttribute TL = new DrawingAttribute("TL");
        internal static readonly DrawingAttribute TR = new DrawingAttribute("TR");
        internal static readonly DrawingAttribute BL = new DrawingAttribute("BL");
        internal static readonly DrawingAttribute BR = new DrawingAttribute("BR");
        internal static readonly DrawingAttribute Thick = new DrawingAttribute("Thick");
        internal static readonly DrawingAttribute Kind = new DrawingAttribute("Kind");
        internal static readonly DrawingAttribute Code = new DrawingAttribute("Code");
        /// <summary>
        /// Soeji and Kintou carry strings identical to their field names.
        /// </summary>
        internal static readonly DrawingAttribute Soeji = new DrawingAttribute("Soeji");
        internal static readonly DrawingAttribute Kintou = new DrawingAttribute("Kintou");

        internal static readonly DrawingAttribute StartStop = new DrawingAttribute("StartStop");
        /// <summary>
        /// The field is CodeSetAbc but its Name is CodeSetABC, so lookups by string must use the
        /// upper-case form.
        /// </summary>
        internal static readonly DrawingAttribute CodeSetAbc = new DrawingAttribute("CodeSetABC");
        internal static readonly DrawingAttribute Point = new DrawingAttribute("Point");

        /// <summary>
        /// The QR names and StringEncoding match their field names exactly.
        /// </summary>
        internal static readonly DrawingAttribute QrVersion = new DrawingAttribute("QrVersion");
        internal static readonly DrawingAttribute QrErrCorrect = new DrawingAttribute("QrErrCorrect");
        internal static readonly DrawingAttribute StringEncoding = new DrawingAttribute("StringEncoding");

        /// <summary>
        /// The PDF417 strings carry an upper-case PDF417_ prefix with an underscore, unlike the
        /// field names.
        /// </summary>
        internal static readonly DrawingAttribute Pdf417SizeKind = new DrawingAttribute("PDF417_SizeKind");
        internal static readonly DrawingAttribute Pdf417CodeRows = new DrawingAttribute("PDF417_CodeRows");
        internal static readonly DrawingAttribute Pdf417CodeColumns = new DrawingAttribute("PDF417_CodeColumns");
        internal static readonly DrawingAttribute Pdf417ErrorLevel = new DrawingAttribute("PDF417_ErrorLevel");
        internal static readonly DrawingAttribute Pdf417UseAutoErrorLevel = new DrawingAttribute("PDF417_UseAutoErrorLevel");
        internal static readonly DrawingAttribute Pdf417AspectRatio = new DrawingAttribute("PDF417_AspectRatio");

        /// <summary>
        /// The DataMatrix string also uses an underscore: DataMatrix_CodeSize.
        /// </summary>
        internal static readonly DrawingAttribute DataMatrixCodeSize = new DrawingAttribute("DataMatrix_CodeSize");
       
        internal static readonly DrawingAttribute ImageSizeType = new DrawingAttribute("ImageSizeType");
        internal static readonly DrawingAttribute Agree = new DrawingAttribute("Agree");

        /// <summary>
        /// The IntervalX and IntervalY strings match their field names.
        /// </summary>
        internal static readonly DrawingAttribute IntervalX = new DrawingAttribute("IntervalX");
        internal static readonly DrawingAttribute IntervalY = new DrawingAttribute("IntervalY");


        
        /// <summary>
        /// The font names use the SVG forms font-style, font-weight, font-family and font-size.
        /// </summary>
        internal static readonly DrawingAttribute FontStyle = new DrawingAttribute("font-style");
        internal static readonly DrawingAttribute FontWeight = new DrawingAttribute("font-weight");
        internal static readonly DrawingAttribute TextDecoration = new DrawingAttribute("text-decoration");
        internal static readonly DrawingAttribute FontFamily = new DrawingAttribute("font-family");
        internal static readonly DrawingAttribute FontSize = new DrawingAttribute("font-size");
        /// <summary>
        /// TextDecorationAlt repeats text-decoration as a second object, like the width, height and
        /// fill pairs.
        /// </summary>
        internal static readonly DrawingAttribute TextDecorationAlt = new DrawingAttribute("text-decoration");

        internal static readonly DrawingAttribute Unit = new DrawingAttribute("Unit");    // 単位
        internal static readonly DrawingAttribute Index = new DrawingAttribute("Index");             // index
        /// <summary>
        /// The AttrName string matches the field name.
        /// </summary>
        internal static readonly DrawingAttribute AttrName = new DrawingAttribute("AttrName");       // 属性ニモック名
        internal static readonly DrawingAttribute Pos = new DrawingAttribute("Pos");                 // 座標
        internal static readonly DrawingAttribute Pattern = new DrawingAttribute("Pattern"); 
        internal static readonly DrawingAttribute FontAttr = new DrawingAttribute("FontAttr");       // フォント情報
        internal static readonly DrawingAttribute LineAttr = new DrawingAttribute("LineAttr");       // 線情報
        internal static readonly DrawingAttribute HatchAttr = new DrawingAttribute("HatchAttr");     // 網かけ情報
        internal static readonly DrawingAttribute Drawing = new DrawingAttribute("Drawing");         // 一括描画情報
        internal static readonly DrawingAttribute Repeat = new DrawingAttribute("Repeat");           // 繰り返し数
        internal static readonly DrawingAttribute ShearX = new DrawingAttribute("ShearX");           // シアーX
        internal static readonly DrawingAttribute ShearY = new DrawingAttribute("ShearY");           // シアーY
        internal static readonly DrawingAttribute ShearStretch = new DrawingAttribute("ShearStretch");// 斜め方向延長比率
        internal static readonly DrawingAttribute RevText = new DrawingAttribute("RevText");         // 文字列を反転する
        internal static readonly DrawingAttribute WriteVertically = new DrawingAttribute("WriteVertically");    // 文字列を縦書きにする   
        internal static readonly DrawingAttribute FontBold = new DrawingAttribute("FontBold");       // フォント情報時　Boldを
        internal static readonly DrawingAttribute DelimiterProcess = new DrawingAttribute("DelimiterProcess"); 
        internal static readonly DrawingAttribute DelimiterString = new DrawingAttribute("DelimiterString");
        /// <summary>
        /// The field names end in F and R, but the strings end in lower-case f and r, so string
        /// lookups must match that case.
        /// </summary>
        internal static readonly DrawingAttribute DelimiterPileRateF = new DrawingAttribute("DelimiterPileRatef");
        internal static readonly DrawingAttribute DelimiterPileRateR = new DrawingAttribute("DelimiterPileRater");
        internal static readonly DrawingAttribute PileRate = new DrawingAttribute("PileRate");
        internal static readonly DrawingAttribute PileOrderLeftFront = new DrawingAttribute("PileOrderLeftFront");
        internal static readonly DrawingAttribute ProjectionX = new DrawingAttribute("ProjectionX");          
        internal static readonly DrawingAttribute ProjectionY = new DrawingAttribute("ProjectionY");  
        internal static readonly DrawingAttribute ShadowX = new DrawingAttribute("ShadowX");          
        internal static readonly DrawingAttribute ShadowY = new DrawingAttribute("ShadowY");
        internal static readonly DrawingAttribute ShadowColor = new DrawingAttribute("ShadowColor");          
        internal static readonly DrawingAttribute ShadowLineColor = new DrawingAttribute("ShadowLineColor");
        internal static readonly DrawingAttribute ShadowLineWidth = new DrawingAttribute("ShadowLineWidth");          
        internal static readonly DrawingAttribute ShadowStretch = new DrawingAttribute("ShadowStretch");
        /// <summary>
        /// CharAngle is the last name in the set.
        /// </summary>
        internal static readonly DrawingAttribute CharAngle = new DrawingAttribute("CharAngle");
             
        // 名称
        private string strName;
        /// <summary>
        /// Read-only; the string given at construction never changes.
        /// </summary>
        internal string Name
        {
            get { return strName; }
        }

        // コンストラクタ
        private DrawingAttribute(string inName)
        {
            // This is the only place strName is set, and no instances exist beyond the static
            // fields.
            strName = inName;
        }
    }
}
