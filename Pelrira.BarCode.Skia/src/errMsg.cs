/*
 * Defines exception types for rejected barcode input, each deriving from ApplicationException and
 * carrying a fixed message in Japanese or English. The language comes from the static
 * PelriraC.Lang, which every constructor reads once and hands to the base constructor. The message
 * text is therefore settled when the exception is created, and a later change to Lang does not
 * alter it. Some types splice the offending text into the message, and the Code128 and GS1-128
 * types also append its character codes through PelriraC.Hex. Every type offers a constructor
 * taking an inner exception, which surfaces as InnerException with the same message text.
 */
using System;

namespace Pelrira.BarCode.Skia
{
	/// <summary>
	/// Holds what the message classes here share: the language switch read by each constructor, and
	/// the hex formatter used by the Code128 and GS1-128 messages.
	/// </summary>
	internal class PelriraC
	{
		/// <summary>
		/// Japanese is 0, so a default Language value is Japanese, and English is 1. Constructors
		/// test only for equality with Japanese, so English or any other value cast into the enum
		/// yields the English text.
		/// </summary>
		public enum Language { Japanese = 0, English };
		/// <summary>
		/// One setting for all the exception types. Set it before an exception is constructed,
		/// because the message is built from its value at that moment and is stored by the base
		/// Exception, not re-read.
		/// </summary>
		public static PelriraC.Language Lang = PelriraC.Language.Japanese;

		/// <summary>
		/// The character codes of s in hexadecimal for the "(0x..)" part of a message; e.g. "~"
		/// gives "7E". A null s gives an empty string.
		/// </summary>
		internal static string Hex(string s)
		{
			// Appends, with no separator, each char's UTF-16 code as uppercase hex of at least two
			// digits. For example, "ab" gives "6162" and a tab gives "09" thanks to the padding. A
			// CJK char gives four digits, so char boundaries cannot always be recovered from the
			// result.
			string hex = "";
			// The ?? "" lets a null argument loop zero times instead of throwing from foreach. A
			// char outside the Basic Multilingual Plane is a surrogate pair, so it comes out as
			// two four-digit groups.
			foreach (char c in s ?? "") hex += ((int)c).ToString("X2");
			return hex;
		}
	} // class PelriraC
	/// <summary>
	/// The message is prefix + s + suffix, where the suffix lists the Code 39 characters accepted.
	/// A null s leaves empty quotes, since C# string concatenation treats null as empty.
	/// </summary>
	internal class errCode39BadChar : ApplicationException
	{
		/// <summary>
		/// The chosen pair is joined around s with no trimming or escaping, so a newline inside s
		/// splits the quoted part across lines.
		/// </summary>
		const string msgJp1 = "Pelrira.BarCode.Code39 :\n使用できない文字 = '";
		const string msgJp2 = "' が使用されました。\n使用できる文字は\"1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%\"です。";

		const string msgEn1 = "Pelrira.BarCode.Code39 :\nInvalid character = '";
		const string msgEn2 = "' was used.\nAvailable characters = \"1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%\"";

		/// <summary>
		/// Example with Lang set to English and s = "a": the message reads "Pelrira.BarCode.Code39
		/// :", a line break, "Invalid character = 'a' was used.", another break, then the list of
		/// available characters.
		/// </summary>
		internal errCode39BadChar(string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2) { }
		/// <summary>
		/// Gives the same text as the one-argument form. The innerException parameter comes first
		/// here, the reverse of the base constructor's order, and is passed on as InnerException.
		/// </summary>
		internal errCode39BadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2, innerException) { }
	}
	/// <summary>
	/// Unlike the Code 39 message, this one lists no allowed set but appends the character codes of
	/// s, so a nonprinting character is still identifiable. With English and s = "\t", the second
	/// line reads "Invalid character = '&lt;tab&gt;' ASCII-CODE(0x09) was used."
	/// </summary>
	internal class errCode128BadChar : ApplicationException
	{
		const string msgJp1 = "Pelrira.BarCode.Code128 :\n使用できない文字 = '";
		/// <summary>
		/// msgJp2 ends with "(0x" and msgJp3 starts with the closing parenthesis. The digits from
		/// PelriraC.Hex(s) go between them, so an empty or null s yields "(0x)".
		/// </summary>
		const string msgJp2 = "' ASCIIコード(0x";
		const string msgJp3 = ") が使用されました。";

		/// <summary>
		/// The English three-part form mirrors the Japanese layout exactly, so the quoted text and
		/// the hex digits sit in the same order in either language.
		/// </summary>
		const string msgEn1 = "Pelrira.BarCode.Code128 :\nInvalid character = '";
		const string msgEn2 = "' ASCII-CODE(0x";
		const string msgEn3 = ") was used.";

		/// <summary>
		/// The text in s goes verbatim between the quotes and its character codes in hexadecimal
		/// between the parentheses; the language is fixed at construction as elsewhere.
		/// </summary>
		internal errCode128BadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 + PelriraC.Hex(s) + msgJp3 : msgEn1 + s + msgEn2 + PelriraC.Hex(s) + msgEn3, innerException) { }
	}
	/// <summary>
	/// Built the same way as the Code128 message, under a GS1-128 prefix. The string s appears
	/// twice, once raw and once as hex, so both parts always describe the same text.
	/// </summary>
	internal class errGS1_128BadChar : ApplicationException
	{
		const string msgJp1 = "Pelrira.BarCode.GS1-128 :\n使用できない文字 = '";
		const string msgJp2 = "' ASCIIコード(0x";
		const string msgJp3 = ") が使用されました。";

		const string msgEn1 = "Pelrira.BarCode.GS1-128 :\nInvalid character = '";
		const string msgEn2 = "' ASCII-CODE(0x";
		const string msgEn3 = ") was used.";

		/// <summary>
		/// The text in s goes verbatim between the quotes and its character codes in hexadecimal
		/// between the parentheses; the language is fixed at construction as elsewhere.
		/// </summary>
		internal errGS1_128BadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 + PelriraC.Hex(s) + msgJp3 : msgEn1 + s + msgEn2 + PelriraC.Hex(s) + msgEn3, innerException) { }
	}

	/// <summary>
	/// Same layout as the Code 39 message: prefix, quoted text, then an allowed-character list. The
	/// list here is the same literal as in the Code 39 class.
	/// </summary>
	internal class errCode93BadChar : ApplicationException
	{
		const string msgJp1 = "Pelrira.BarCode.Code93 :\n使用できない文字 = '";
		const string msgJp2 = "' が使用されました。\n使用できる文字は\"1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%\"です。";

		const string msgEn1 = "Pelrira.BarCode.Code93 :\nInvalid character = '";
		const string msgEn2 = "' was used.\nAvailable characters = \"1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ-. *$/+%\"";

		internal errCode93BadChar(string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2) { }
		internal errCode93BadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2, innerException) { }
	}
	/// <summary>
	/// The NW7 allowed list holds A to D, six punctuation marks and the ten digits. The s text is
	/// quoted verbatim, as in the other character messages.
	/// </summary>
	internal class errNW7BadChar : ApplicationException
	{
		const string msgJp1 = "Pelrira.BarCode.NW7 :\n使用できない文字 = '";
		const string msgJp2 = "' が使用されました。\n使用できる文字は\"ABCD.+:/$-0123456789\"です。";

		const string msgEn1 = "Pelrira.BarCode.NW7 :\nInvalid character = '";
		const string msgEn2 = "' was used.\nAvailable characters = \"ABCD.+:/$-0123456789\"";

		internal errNW7BadChar(string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2) { }
		internal errNW7BadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2, innerException) { }
	}
	/// <summary>
	/// Takes no argument, so the message says non-numeric input was given without naming the
	/// character. The class itself inspects nothing.
	/// </summary>
	internal class errITFBadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.ITF :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.ITF :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errITFBadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errITFBadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// Follows the same fixed non-numeric pattern as ITF, with a Matrix2of5 prefix. No input text
	/// is stored.
	/// </summary>
	internal class errMatrix2of5BadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.Matrix2of5 :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.Matrix2of5 :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errMatrix2of5BadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errMatrix2of5BadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// Follows the identical fixed pattern with the NEC2of5 prefix.
	/// </summary>
	internal class errNEC2of5BadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.NEC2of5 :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.NEC2of5 :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errNEC2of5BadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errNEC2of5BadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// Carries fixed text stating that the digit count is odd. Neither the length nor the code is
	/// stored in the exception.
	/// </summary>
	internal class errITFOddLen : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.ITF :\nコードの桁数が奇数です。\nITFでは偶数の桁数しか表現できません。";
		const string msgEn = "Pelrira.BarCode.ITF :\nIt is an odd number of digits of the code.\nThe ITF can only represent an even number of digits.";
		internal errITFOddLen() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errITFOddLen(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// The three JAN13 classes separate non-numeric input, wrong length and wrong check digit.
	/// Because the messages carry no data, a catch block can tell the failures apart only by type.
	/// </summary>
	internal class errJAN13BadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN13 :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.JAN13 :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errJAN13BadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN13BadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errJAN13BadLen : ApplicationException
	{
		/// <summary>
		/// The length text names 13 or 12 digits as accepted, and states that with 12 digits the
		/// check character is added automatically.
		/// </summary>
		const string msgJp = "Pelrira.BarCode.JAN13 :\nコードの桁数は、13桁か、12桁を指定してください。\n12桁の場合チェックキャラクタを自動付与します。";
		const string msgEn = "Pelrira.BarCode.JAN13 :\nDigit code, or 13 digits, 12 digits please specify.\nIf the automatic addition of 12-digit check character.";
		internal errJAN13BadLen() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN13BadLen(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// Holds neither the expected nor the actual check digit, only the fixed text.
	/// </summary>
	internal class errJAN13CheckDigit : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN13 :\nコード末尾のチェックデジットが誤っています。";
		const string msgEn = "Pelrira.BarCode.JAN13 :\nCheck digit at the end of the code is incorrect.";
		internal errJAN13CheckDigit() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN13CheckDigit(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// JAN8 repeats the JAN13 split into character, length and check-digit failures, with 8 and 7
	/// digits in the length text.
	/// </summary>
	internal class errJAN8BadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN8 :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.JAN8 :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errJAN8BadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN8BadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errJAN8BadLen : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN8 :\nコードの桁数は、8桁か、7桁を指定してください。\n7桁の場合チェックキャラクタを自動付与します。";
		const string msgEn = "Pelrira.BarCode.JAN8 :\nDigit code, or 8 digits, 7 digits please specify.\nIf the automatic addition of 7-digit check character.";
		internal errJAN8BadLen() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN8BadLen(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errJAN8CheckDigit : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN8 :\nコード末尾のチェックデジットが誤っています。";
		const string msgEn = "Pelrira.BarCode.JAN8 :\nCheck digit at the end of the code is incorrect.";
		internal errJAN8CheckDigit() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errJAN8CheckDigit(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errUPC_ABadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_A :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.UPC_A :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errUPC_ABadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_ABadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// The UPC_A length text accepts 12 or 11 digits, with the check character added for 11.
	/// </summary>
	internal class errUPC_ABadLen : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_A :\nコードの桁数は、11桁か、12桁を指定してください。\n11桁の場合チェックキャラクタを自動付与します。";
		const string msgEn = "Pelrira.BarCode.UPC_A :\nDigit code, or 12 digits, 11 digits please specify.\nIf the automatic addition of 11-digit check character.";
		internal errUPC_ABadLen() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_ABadLen(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errUPC_ACheckDigit : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_A :\nコード末尾のチェックデジットが誤っています。";
		const string msgEn = "Pelrira.BarCode.UPC_A :\nCheck digit at the end of the code is incorrect.";
		internal errUPC_ACheckDigit() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_ACheckDigit(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errUPC_EBadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_E :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.UPC_E :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errUPC_EBadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_EBadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// The UPC_E length text accepts 7 or 6 digits, with the check character added for 6.
	/// </summary>
	internal class errUPC_EBadLen : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_E :\nコードの桁数は、7桁か、6桁を指定してください。\n6桁の場合チェックキャラクタを自動付与します。";
		const string msgEn = "Pelrira.BarCode.UPC_E :\nDigit code, or 7 digits, 6 digits please specify.\nIf the automatic addition of 6-digit check character.";
		internal errUPC_EBadLen() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_EBadLen(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	internal class errUPC_ECheckDigit : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_E :\nコード末尾のチェックデジットが誤っています。";
		const string msgEn = "Pelrira.BarCode.UPC_E :\nCheck digit at the end of the code is incorrect.";
		internal errUPC_ECheckDigit() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_ECheckDigit(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// The fixed text says the check digit cannot be computed for the code's form, and states
	/// conditions on the first and seventh digits. No value from the input is included.
	/// </summary>
	internal class errUPC_E_BadCodeForCheckDigit : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.UPC_E :\nチェックディジットを計算できるコード体系ではありません。\n1桁目=0/7桁目=0～9でなければいけません。";
		const string msgEn = "Pelrira.BarCode.UPC_E :\nIt is not a code can calculate the check digit.\nThe code must be a 1 digit = 0/7 digit = 0-9.";
		internal errUPC_E_BadCodeForCheckDigit() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errUPC_E_BadCodeForCheckDigit(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// The Japanese and English prefixes name the symbology differently, so matching messages by
	/// prefix would need both forms. The allowed set is the digits, hyphen and A to Z.
	/// </summary>
	internal class errYubinBadChar : ApplicationException
	{
		const string msgJp1 = "Pelrira.BarCode.郵便カスタマバーコード :\n使用できない文字 = '";
		const string msgJp2 = "' が使用されました。\n使用できる文字は\"0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ\"です。";

		const string msgEn1 = "Pelrira.BarCode.ZIP :\nInvalid character = '";
		const string msgEn2 = "' was used.\nAvailable characters = \"0123456789-ABCDEFGHIJKLMNOPQRSTUVWXYZ\"";

		internal errYubinBadChar(string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2) { }
		internal errYubinBadChar(Exception innerException, string s) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp1 + s + msgJp2 : msgEn1 + s + msgEn2, innerException) { }
	}
	/// <summary>
	/// Its text is the same JAN8 non-numeric message as errJAN8BadChar, so only the type
	/// distinguishes the two exceptions.
	/// </summary>
	internal class errCheckDigitBadChar : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.JAN8 :\n数字以外の文字が使用されました。\n使用できる文字は数字のみです。";
		const string msgEn = "Pelrira.BarCode.JAN8 :\nNon-numeric characters were used.\nCharacters can use numbers only.";
		internal errCheckDigitBadChar() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errCheckDigitBadChar(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
	/// <summary>
	/// Fixed text only. Neither the length that was exceeded nor the version in use is stored.
	/// </summary>
	internal class errQRCodeOverLength : ApplicationException
	{
		const string msgJp = "Pelrira.BarCode.QR :\nこのバージョンのQRコードに格納できる文字数をオーバーしました。";
		const string msgEn = "Pelrira.BarCode.QR :\nThis version of the QR code can contain up over a number of characters.";
		internal errQRCodeOverLength() : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn) { }
		internal errQRCodeOverLength(Exception innerException) : base((PelriraC.Lang == PelriraC.Language.Japanese) ? msgJp : msgEn, innerException) { }
	}
}
