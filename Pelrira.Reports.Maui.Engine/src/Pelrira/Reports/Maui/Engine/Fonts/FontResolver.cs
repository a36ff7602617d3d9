/*
 * Maps report font names to SkiaSharp typefaces. It tries, in order, names registered in memory or
 * on disk, alias tables, exact system matches, names ending in a weight word, and finally the
 * fallback family list. Resolve and GetTypeface wrap the candidate search and use the
 * thread-static pendingMissing flag, so a name already reported as missing is not reported again
 * by the fallback path. Warnings are deduplicated per requested family, queued, and passed to the
 * Warning handler. Static caches shared by all instances record which names are registered or
 * missing, and which returned faces really carry bold or italic.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using Buffers;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Fonts;

/// <summary>
/// レポートに指定されたフォント名から SkiaSharp の SKTypeface を解決する。
/// RDLC/Reports Web の論理フォント名を各プラットフォームの実フォントへ対応させる。
/// 存在しないファミリーは FallbackFamily に静かに置換せず、警告を記録して代替を探す。
/// Register でファイルまたはメモリバッファから追加フォントを登録でき、
/// 未登録のファイルはプラットフォーム固有のディレクトリから検索する。
/// </summary>
public sealed class FontResolver
{
	private const string EmbeddedJapaneseFamily = "Reports Web Embedded Noto Sans JP";

	/// <summary>
	/// Per-instance registrations with case-insensitive keys; during resolution, fontData entries
	/// take priority over fontFiles.
	/// </summary>
	private readonly Dictionary<string, string> fontFiles = new(StringComparer.OrdinalIgnoreCase);
	private readonly Dictionary<string, SKData> fontData = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// warnings keeps reported substitutions in order, while warnedFamilies lets each requested
	/// family name be reported only once until ClearWarnings runs.
	/// </summary>
	private readonly ConcurrentQueue<FontResolutionWarning> warnings = new();
	private readonly ConcurrentDictionary<string, byte> warnedFamilies = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Both values are read from the environment once, at type initialization; SetTestOverrides
	/// replaces them and clears the missing-name cache.
	/// </summary>
	private static HashSet<string> TestHiddenFamilies = ParseFamilies(Environment.GetEnvironmentVariable("PELRIRA_REPORTS_HIDE_FONT_FAMILIES"));
	private static bool TestEmbeddedFallback = Environment.GetEnvironmentVariable("PELRIRA_REPORTS_USE_EMBEDDED_FALLBACK_FONT") == "1";
	/// <summary>
	/// Static caches shared by every resolver: MissingNames memoizes IsUnresolvable per exact
	/// ordinal name, and RegisteredNames ignores case and holds any name registered through any
	/// instance.
	/// </summary>
	private static readonly ConcurrentDictionary<string, bool> MissingNames = new(StringComparer.Ordinal);
	private static readonly ConcurrentDictionary<string, byte> RegisteredNames = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// ResolveLegacyWeight tries these words in array order; the first word that ends the name and
	/// whose styled face lists the full name wins.
	/// </summary>
	private static readonly (string Word, SKFontStyleWeight Weight)[] LegacyWeightWords =
	[
		("Black", SKFontStyleWeight.Black), ("黒", SKFontStyleWeight.Black),
		("ExtraBold", SKFontStyleWeight.ExtraBold), ("超太", SKFontStyleWeight.ExtraBold),
		("Semibold", SKFontStyleWeight.SemiBold), ("Demibold", SKFontStyleWeight.SemiBold), ("太", SKFontStyleWeight.SemiBold),
		("Bold", SKFontStyleWeight.Bold),
		("Medium", SKFontStyleWeight.Medium), ("Light", (SKFontStyleWeight)350), ("細", (SKFontStyleWeight)350),
		("ExtraLight", SKFontStyleWeight.Light), ("超細", SKFontStyleWeight.ExtraLight),
		("Thin", SKFontStyleWeight.ExtraLight), ("極細", SKFontStyleWeight.Thin)
	];
	/// <summary>
	/// Holds bold/italic flags per typeface object without keeping the typeface alive;
	/// ResolveStyledCandidate writes it, and IsBoldFace and IsItalicFace read it.
	/// </summary>
	private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<SKTypeface, StyleFlags> StyledFaces = new();

	public FontResolver()
	{
		// Spreads the policy order into a new list, so later edits here leave the policy's
		// sequence untouched.
		fallbackFamilies = [.. FontPlatformPolicy.GetFallbackFamilies(FontPlatformPolicy.Current)];
		// On non-Linux systems without the override flag, the embedded font is not registered and
		// the policy order is used as is.
		if (!Helpers.IsLinux() && !TestEmbeddedFallback) return;
		fontData[EmbeddedJapaneseFamily] = EmbeddedFont.Data;
		RegisteredNames[EmbeddedJapaneseFamily] = 0;
		// Inserting the embedded family at index 0 makes it the FallbackFamily and the first
		// candidate tried in ResolveWithFallback.
		fallbackFamilies.Insert(0, EmbeddedJapaneseFamily);
	}

	/// <summary>
	/// Mutable, so GetOrCreateValue can set Bold and Italic separately on the same entry.
	/// </summary>
	private sealed class StyleFlags
	{
		internal bool Bold;
		internal bool Italic;
	}

	/// <summary>
	/// Caches resolved typefaces for one scope and disposes every cached face with the scope, so a
	/// face obtained here must not be used after Dispose.
	/// </summary>
	internal sealed class ScopedTypefaces : IDisposable
	{
		private readonly FontResolver resolver;
		private readonly Dictionary<string, SKTypeface> typefaces = new Dictionary<string, SKTypeface>(StringComparer.OrdinalIgnoreCase);

		internal ScopedTypefaces(FontResolver resolver)
		{
			this.resolver = resolver;
		}

		internal SKTypeface GetTypeface(string family, bool bold = false, bool italic = false)
		{
			string normalized = family ?? string.Empty;
			// Example: family Foo, bold, upright gives Foo, U+0001, True, U+0001, False; the
			// control-character separator keeps family text from running into the flags.
			string key = $"{normalized}\u0001{bold}\u0001{italic}";
			if (!typefaces.TryGetValue(key, out SKTypeface? typeface))
			{
				typefaces.Add(key, typeface = resolver.GetTypeface(normalized, bold, italic));
			}
			return typeface;
		}

		public void Dispose()
		{
			foreach (SKTypeface typeface in typefaces.Values)
				typeface.Dispose();
			typefaces.Clear();
		}
	}

	/// <summary>フォントが見つからない場合のフォールバック名。</summary>
	public string FallbackFamily
	{
		// The list can be empty when the platform policy supplies no families; the embedded family
		// name is returned in that case.
		get => fallbackFamilies.FirstOrDefault() ?? EmbeddedJapaneseFamily;
		set
		{
			// Moves the value to the front and drops case-insensitive duplicates, e.g. [A, B, C]
			// set to b gives [b, A, C].
			fallbackFamilies = [value, .. fallbackFamilies.Where(family => !string.Equals(family, value, StringComparison.OrdinalIgnoreCase))];
		}
	}

	private List<string> fallbackFamilies;

	/// <summary>通常の日本語・Latin文字に使用する基本フォントファミリー順序。</summary>
	public IReadOnlyList<string> FallbackFamilies => fallbackFamilies;

	/// <summary>不足フォントの検出時に呼ばれるハンドラ。</summary>
	public Action<FontResolutionWarning>? Warning { get; set; }

	/// <summary>ファミリー単位で重複除外した不足フォント警告。</summary>
	public IReadOnlyList<FontResolutionWarning> Warnings => warnings.ToArray();

	/// <summary>
	/// ファイルパスからフォントを登録する。登録したファミリーは Resolve で解決される。
	/// </summary>
	/// <exception cref="FileNotFoundException">フォントファイルが見つからない場合。</exception>
	public void Register(string familyName, string fontFilePath)
	{
		if (string.IsNullOrWhiteSpace(familyName)) throw new ArgumentException("フォントファミリー名を指定してください。", nameof(familyName));
		if (!File.Exists(fontFilePath)) throw new FileNotFoundException("フォントファイルが見つかりません。", fontFilePath);
		// Registering a name again replaces its path; removing it from MissingNames makes
		// IsMissingFamily evaluate it again.
		fontFiles[familyName] = fontFilePath;
		RegisteredNames[familyName] = 0;
		MissingNames.TryRemove(familyName, out _);
	}

	/// <summary>メモリ上のフォントバイト列を登録する。</summary>
	internal void RegisterData(string familyName, byte[] fontData)
	{
		if (string.IsNullOrWhiteSpace(familyName)) throw new ArgumentException("フォントファミリー名を指定してください。", nameof(familyName));
		ArgumentNullException.ThrowIfNull(fontData);
		if (fontData.Length == 0) throw new ArgumentException("フォントデータが空のため登録できません。", nameof(fontData));
		// Stores a copy, so the caller may reuse the array; a memory entry outranks any file
		// registration under the same name.
		this.fontData[familyName] = SKData.CreateCopy(fontData);
		RegisteredNames[familyName] = 0;
		MissingNames.TryRemove(familyName, out _);
	}

	/// <summary>通常文字の既定順序を置き換える。有効なファミリーが 1 つもない場合は例外を送出する。</summary>
	public void SetFallbackFamilies(IEnumerable<string> families)
	{
		ArgumentNullException.ThrowIfNull(families);
		// Blank names are dropped, and among case-insensitive duplicates the first spelling is
		// kept, e.g. [" ", A, a, B] becomes [A, B].
		fallbackFamilies = [.. families.Where(family => !string.IsNullOrWhiteSpace(family)).Distinct(StringComparer.OrdinalIgnoreCase)];
		if (fallbackFamilies.Count == 0) throw new ArgumentException("少なくとも 1 つのフォントファミリーを指定してください。", nameof(families));
	}

	/// <summary>システムの標準フォントディレクトリを検索し、検出したフォントを登録する。</summary>
	/// <returns>登録したフォント数と検出時のエラー。既に登録済みのファミリーは再登録しない。</returns>
	public FontCatalogResult DiscoverAndRegisterSystemFonts()
	{
		var result = FontCatalog.DiscoverSystemFonts();
		foreach (var font in result.Fonts)
		{
			// Names already in fontFiles keep their path and only the first file seen per new
			// family is added; fontData entries are not consulted.
			if (!fontFiles.ContainsKey(font.FamilyName))
			{
				fontFiles.Add(font.FamilyName, font.FilePath);
				RegisteredNames[font.FamilyName] = 0;
				MissingNames.TryRemove(font.FamilyName, out _);
			}
		}
		return result;
	}

	/// <summary>現在登録済みのファミリー名とファイルパスを返す。</summary>
	public IReadOnlyDictionary<string, string> RegisteredFonts => new Dictionary<string, string>(fontFiles, StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// The localized table wins over FontMetrics2.ResolveFamily; when both return null the result
	/// is an empty string, which ResolveCandidate treats as a request for the fallback family.
	/// </summary>
	internal static string ResolveAlias(string? family)
		=> ResolveLocalizedAlias(family) ?? FontMetrics2.ResolveFamily(family) ?? string.Empty;

	internal static string? ResolveLocalizedAlias(string? family)
	{
		// After trimming, matching is exact and case-sensitive, which is why full-width and
		// half-width spellings are listed separately; unknown names return null.
		var trimmed = (family ?? string.Empty).Trim();
		if (trimmed is "MS P明朝" or "MS明朝" or "ＭＳ 明朝") return "MS P明朝";
		if (trimmed is "MS ゴシック" or "MS Gothic" or "ＭＳ ゴシック" or "メイリオ" or "Meiryo" or "游ゴシック" or "Yu Gothic" or "メイリオ UI" or "Meiryo UI" or "游ゴシック UI" or "Yu Gothic UI") return "ＭＳ ゴシック";
		if (trimmed is "Arial" or "Helvetica" or "Liberation Sans" or "メイリオ Fixed" or "Meiryo UI Fixed") return "Arial";
		if (trimmed is "Times New Roman" or "Times" or "Liberation Serif") return "Times New Roman";
		if (trimmed is "Courier New" or "Courier" or "Liberation Mono" or "ヒラギノ角ゴシック" or "Hiragino Kaku Gothic ProN" or "Hiragino Sans" or "Hiragino Kaku Gothic Pro" or "Noto Sans CJK JP" or "Source Han Sans" or "Source Han Sans JP" or "Source Han Sans Normal" or "Roboto Condensed") return "ＭＳ ゴシック";
		if (trimmed is "ヒラギノ明朝 ProN" or "Hiragino Mincho ProN" or "Hiragino Mincho Pro" or "Noto Serif CJK JP" or "Source Han Serif") return "MS P明朝";
		return null;
	}

	/// <remarks>
	/// 解決優先度:
	/// 1. fontData に登録済みのメモリバッファ（RegisterData で渡されたもの・組み込みフォント）
	/// 2. fontFiles に登録済みのファイルパス
	/// 3. システムフォント名によるマッチング（Arial → Liberation Sans 等）
	/// 4. レガシー重みサフィックス分解（"メイリオ Bold" → Meiryo + Bold 等）
	/// 5. 不足名を警告として記録し、通常文字の代替ファミリーへ緩いマッチング
	/// </remarks>
	public SKTypeface Resolve(string? familyName)
	{
		string? requestedName = familyName;
		// The previous flag is saved and restored in finally because ResolveStyledCandidate calls
		// Resolve again on the same thread.
		bool previousPendingMissing = pendingMissing;
		// The flag tells ResolveWithFallback that RecordWarningIfMissing will report this name
		// afterwards, so only one warning results.
		pendingMissing = HasMissingFamily(requestedName);
		try
		{
			SKTypeface typeface = ResolveCandidate(familyName);
			RecordWarningIfMissing(requestedName, typeface);
			return typeface;
		}
		finally
		{
			pendingMissing = previousPendingMissing;
		}
	}

	/// <summary>
	/// True only for a non-blank name that this instance has not registered, that IsMissingFamily
	/// finds unresolvable, and that FontMetrics2 maps to the platform fallback name.
	/// </summary>
	private bool HasMissingFamily(string? name)
		=> !string.IsNullOrWhiteSpace(name)
			&& !fontData.ContainsKey(name)
			&& !fontFiles.ContainsKey(name)
			&& IsMissingFamily(name)
			&& FontMetrics2.ResolveFamily(name) == FontPlatformPolicy.FallbackFamilyName;

	private void RecordWarningIfMissing(string? requestedName, SKTypeface typeface)
	{
		if (!HasMissingFamily(requestedName)) return;
		RecordWarning(new FontResolutionWarning(requestedName!, typeface.FamilyName, "指定フォントがこの端末に見つからないため 別のフォントへ置換しました。"));
	}

	private void RecordWarning(FontResolutionWarning warning)
	{
		// Deduplication is by requested family, so a later substitution for the same name is
		// dropped even if its reason or result differs.
		if (!warnedFamilies.TryAdd(warning.RequestedFamily, 0)) return;
		warnings.Enqueue(warning);
		Warning?.Invoke(warning);
	}

	/// <summary>
	/// Names registered under their raw spelling skip aliasing; every other name is aliased first
	/// and then passes through registries, the system lookup and the weight-word split. Each probe
	/// that is rejected is disposed before the next step.
	/// </summary>
	private SKTypeface ResolveCandidate(string? familyName)
	{
		// 原值优先：调用者通过 Register() 显式注册的字体名不受别名/legacy 规范化影响
		if (!string.IsNullOrWhiteSpace(familyName) && !fontData.ContainsKey(familyName) && !fontFiles.ContainsKey(familyName))
			familyName = ResolveAlias(familyName);

		// 解決優先度 1: メモリバイト列（RegisterData・組み込みフォント由来）
		if (!string.IsNullOrWhiteSpace(familyName) && fontData.TryGetValue(familyName, out var data))
			return SKTypeface.FromData(data) ?? ResolveWithFallback(familyName, "登録済みのフォントデータを読み込めません。");

		// 解決優先度 2: ファイルパス（Register 由来または DiscoverAndRegisterSystemFonts 由来）
		if (!string.IsNullOrWhiteSpace(familyName) && fontFiles.TryGetValue(familyName, out var path))
		{
			// A registered file may have been deleted since registration, so its existence is
			// checked again before loading.
			if (!File.Exists(path))
				return ResolveWithFallback(familyName, $"登録済みフォントファイル '{path}' が見つかりません。");

			var file = SKTypeface.FromFile(path);
			return file ?? ResolveWithFallback(familyName, "登録済みのフォントファイルを読み込めません。");
		}

		// A name that is blank after aliasing resolves to the fallback family, first from memory
		// and then by system name, with no warning.
		if (string.IsNullOrWhiteSpace(familyName))
			return (fontData.TryGetValue(FallbackFamily, out var fallbackData) ? SKTypeface.FromData(fallbackData) : null) ?? SKTypeface.FromFamilyName(FallbackFamily);
		// Hidden names, which come only from the override settings, skip the system lookup and go
		// straight to substitution.
		if (IsHidden(familyName))
			return ResolveWithFallback(familyName, "指定フォントを利用できません。");
		// FromFamilyName(familyName) は通常 Typeface を返すが、OS にインストールされていない
		// ファミリー名（例: "Microsoft YaHei"）を渡すと Liberation Sans 等の OS フォールバック
		// 字形へ暗黙に落ちることがある。名前解決はできても意味的にマッチしない場合は棄却する。
		var exact = SKTypeface.FromFamilyName(familyName);
		// Outside Windows, MatchesExactFamily returns false, so only a face whose family name
		// equals the request is accepted.
		if (exact is not null && (string.Equals(exact.FamilyName, familyName, StringComparison.OrdinalIgnoreCase) || MatchesExactFamily(familyName, exact)))
			return exact;
		exact?.Dispose();

		// 解決優先度 4: レガシー重みサフィックスの分解
		var legacy = ResolveLegacyWeight(familyName);
		if (legacy is not null)
			return legacy;

		return ResolveWithFallback(familyName, "指定文字を含む利用可能なフォントを端末から検出できません。");
	}

	/// <summary>
	/// Example: Foo Bold drops the space and word, then queries Foo at Bold weight; the match is
	/// kept only if its name table lists Foo Bold, otherwise the next word is tried.
	/// </summary>
	private static SKTypeface? ResolveLegacyWeight(string familyName)
	{
		foreach (var (word, weight) in LegacyWeightWords)
		{
			if (!familyName.EndsWith(" " + word, StringComparison.OrdinalIgnoreCase))
				continue;
			// The range removes the word plus its leading space; a name consisting only of the
			// suffix leaves an empty base and is skipped.
			var baseName = familyName[..^(word.Length + 1)].Trim();
			if (baseName.Length == 0)
				continue;
			var styled = SKFontManager.Default.MatchFamily(baseName, new SKFontStyle(weight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright));
			if (styled is not null && ReadFamilyNames(styled).Contains(familyName, StringComparer.OrdinalIgnoreCase))
				return styled;
			styled?.Dispose();
		}
		return null;
	}

	/// <summary>
	/// Returns an empty list when the table is absent or shorter than its 6-byte header; malformed
	/// records are skipped instead of throwing.
	/// </summary>
	internal static IReadOnlyList<string> ReadFamilyNames(SKTypeface typeface)
	{
		var names = new List<string>();
		// "name" テーブルから言語 ID 1 の名前レコードを読み取る。
		if (!typeface.TryGetTableData(0x6e616d65, out byte[] data) || data.Length < 6)
			return names;
		// The header holds the record count at byte 2 and the string storage offset at byte 4.
		int count = Be(2), storage = Be(4);
		for (int i = 0; i < count; i++)
		{
			// Each record is 12 bytes and follows the header, e.g. record 2 starts at byte 30; a
			// truncated record ends the loop.
			int offset = 6 + 12 * i;
			if (offset + 12 > data.Length) break;
			int platform = Be(offset), encoding = Be(offset + 2), language = Be(offset + 6), length = Be(offset + 8), valueOffset = Be(offset + 10);
			// A record is decoded only when its value at offset+6 equals 1 and its string lies
			// wholly inside the table.
			if (language != 1 || storage + valueOffset + length > data.Length) continue;
			// Platform 3 with encoding 0, 1 or 10 is decoded as UTF-16 big-endian and platform 1
			// with encoding 0 as ASCII; other records are ignored.
			if (platform == 3 && (encoding <= 1 || encoding == 10))
				names.Add(Encoding.BigEndianUnicode.GetString(data, storage + valueOffset, length));
			else if (platform == 1 && encoding == 0)
				names.Add(Encoding.ASCII.GetString(data, storage + valueOffset, length));
		}
		return names;
		// Reads a big-endian 16-bit value and returns 0 when the read would pass the end of the
		// table.
		int Be(int p) => p + 1 >= data.Length ? 0 : (data[p] << 8) | data[p + 1];
	}

	/// <summary>bold/italic フラグを考慮してタイプフェースを解決する。
	/// <paramref name="bold"/> が true なら FontWeight.Bold (700)、<paramref name="italic"/> が
	/// true なら FontSlant.Italic で SKFontStyle を構成し、<see cref="Resolve(string?)"/> の
	/// 解決優先度に従って該当字形を選ぶ。返した字形が要求通りの bold/italic に対応する場合は
	/// <see cref="StyledFaces"/> に記録し、後段で合成太字・合成斜体を抑制できるようにする。</summary>
	internal SKTypeface GetTypeface(string? familyName, bool bold, bool italic)
	{
		if (familyName is null) familyName = string.Empty;
		// 属性フラグなし → legacy suffix 解析も含む Resolve(string) に委譲
		if (!bold && !italic) return Resolve(familyName);

		// Saves and restores pendingMissing as Resolve does, since the styled path can reach both
		// Resolve and ResolveWithFallback.
		string? requestedName = familyName;
		bool previousPendingMissing = pendingMissing;
		pendingMissing = HasMissingFamily(requestedName);
		try
		{
			SKTypeface typeface = ResolveStyledCandidate(familyName, bold, italic);
			RecordWarningIfMissing(requestedName, typeface);
			return typeface;
		}
		finally
		{
			pendingMissing = previousPendingMissing;
		}
	}

	/// <summary>
	/// Registered names, raw or aliased, go to Resolve without a style, so their faces are never
	/// recorded in StyledFaces and IsBoldFace and IsItalicFace stay false for them.
	/// </summary>
	private SKTypeface ResolveStyledCandidate(string familyName, bool bold, bool italic)
	{
		// 原值优先：调用者通过 Register() 显式注册的字体名不受别名规范化影响
		if (!fontData.ContainsKey(familyName) && !fontFiles.ContainsKey(familyName))
			familyName = ResolveAlias(familyName);

		// 注册済みフォントは原名でのキー検索が必要なので、そちらは通常経路に流す。
		if (fontData.ContainsKey(familyName) || fontFiles.ContainsKey(familyName))
			return Resolve(familyName);

		var style = new SKFontStyle(
			bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
			SKFontStyleWidth.Normal,
			italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

		// A blank name asks for the fallback family in the requested style.
		var styleSource = string.IsNullOrWhiteSpace(familyName) ? FallbackFamily : familyName!;
		if (IsHidden(styleSource))
			return ResolveWithFallback(styleSource, "指定フォントを利用できません。", style);

		var styled = SKTypeface.FromFamilyName(styleSource, style);
		if (styled is not null && (string.Equals(styled.FamilyName, styleSource, StringComparison.OrdinalIgnoreCase)
				|| MatchesExactFamily(styleSource, styled, style)))
		{
			// Bold is recorded only when the actual weight is SemiBold (600) or heavier, and
			// italic for any non-upright slant; a plain face returned for a styled request stays
			// unrecorded.
			if (bold && styled.FontWeight >= (int)SKFontStyleWeight.SemiBold)
				StyledFaces.GetOrCreateValue(styled).Bold = true;
			if (italic && styled.FontSlant != SKFontStyleSlant.Upright)
				StyledFaces.GetOrCreateValue(styled).Italic = true;
			return styled;
		}
		styled?.Dispose();

		// bold/italic 派生が見つからない場合、後置 weight サフィックス
		// を含むファミリー名かを legacy 解析に流す。
		var legacy = ResolveLegacyWeight(styleSource);
		if (legacy is not null) return legacy;

		return ResolveWithFallback(styleSource, "指定文字を含む利用可能なフォントを端末から検出できません。", style);
	}

	/// <summary>
	/// ThreadStatic, so resolutions running on different threads never see each other's flag.
	/// </summary>
	[ThreadStatic]
	private static bool pendingMissing;

	/// <summary>組み込み日本語フォントが指定した文字を含む場合、その字形を返す。</summary>
	internal static SKTypeface? EmbeddedGlyphTypeface(int codePoint)
	{
		// Creates a new face on each call; the caller owns any face returned, and a face lacking
		// the glyph is disposed here.
		var embedded = SKTypeface.FromData(EmbeddedFont.Data);
		if (embedded is not null && embedded.ContainsGlyph(codePoint))
			return embedded;
		embedded?.Dispose(); return null;
	}

	/// <summary>指定されたタイプフェースが太字（actual bold）として記録されているか。
	/// <see cref="GetTypeface(string?, bool, bool)"/> で記録された属性。</summary>
	internal static bool IsBoldFace(SKTypeface typeface) => StyledFaces.TryGetValue(typeface, out var info) && info.Bold;

	/// <summary>指定されたタイプフェースが斜体（actual italic）として記録されているか。
	/// <see cref="GetTypeface(string?, bool, bool)"/> で記録された属性。</summary>
	internal static bool IsItalicFace(SKTypeface typeface) => StyledFaces.TryGetValue(typeface, out var info) && info.Italic;

	private static bool MatchesExactFamily(string requested, SKTypeface candidate, SKFontStyle? style = null)
	{
		// Windows では同じファミリー名とスタイルで再照会し、
		// 同じ物理フォントに解決される場合に true を返す。
		if (!OperatingSystem.IsWindows()) return false;
		// Queries again with the same style, so a bold request is compared against the bold match,
		// not the regular one.
		using var exact = SKFontManager.Default.MatchFamily(requested, style ?? SKFontStyle.Normal);
		return exact is not null && string.Equals(exact.FamilyName, candidate.FamilyName, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>フォント警告の履歴をクリアする。</summary>
	public void ClearWarnings()
	{
		// Clearing warnedFamilies as well lets families that were already reported produce
		// warnings again.
		while (warnings.TryDequeue(out _)) { }
		warnedFamilies.Clear();
	}

	/// <summary>
	/// ファミリー名と bold/italic の組み合わせごとに解決済みの SKTypeface を保持するスコープを返す。
	/// 破棄時に保持していたタイプフェースも破棄する。
	/// </summary>
	internal ScopedTypefaces CreateScope()
	{
		return new ScopedTypefaces(this);
	}

	/// <summary>置換警告を作りながら代替字体を選ぶ経路。登録済みのフォールバック順序を適用する。
	/// <paramref name="style"/> を渡した場合は style を尊重してフォールバックファミリーを検索する。</summary>
	private SKTypeface ResolveWithFallback(string? requestedName, string reason, SKFontStyle? style = null)
	{
		// Walks fallbackFamilies in order: a loadable memory entry wins at once, otherwise an
		// exact name match wins, and the first inexact match is held in case none is exact.
		// Example: with [X, Y], X yields a face named Z, which is held, and Y yields Y, so Z is
		// disposed and Y returned.
		SKTypeface? typeface = null;
		foreach (var family in fallbackFamilies)
		{
			// If the memory data fails to load, the same family is still tried by system name
			// below.
			if (fontData.TryGetValue(family, out var data))
			{
				var memory=SKTypeface.FromData(data);
				if(memory is not null)
				{
					typeface?.Dispose();
					typeface=memory;
					break;
				}
			}
			var candidate = style is not null ? SKTypeface.FromFamilyName(family, style) : SKTypeface.FromFamilyName(family);
			if (candidate is null) continue;
			if (string.Equals(candidate.FamilyName, family, StringComparison.OrdinalIgnoreCase))
			{
				if (typeface is not null && !ReferenceEquals(typeface, candidate)) typeface.Dispose();
				typeface = candidate;
				break;
			}
			typeface ??= candidate;
			if (!ReferenceEquals(typeface, candidate)) candidate.Dispose();
		}
		// When no family produced a candidate, the platform fallback name and then
		// SKTypeface.Default ensure a non-null result.
		typeface ??= SKTypeface.FromFamilyName(FontPlatformPolicy.FallbackFamilyName) ?? SKTypeface.Default;
		FontMetrics.MarkSubstituted(typeface);
		// 既定ファミリーへ解決される不足名の場合は、置換警告として別途記録されるためここでは記録しない。
		if (!(requestedName == FontPlatformPolicy.FallbackFamilyName && pendingMissing))
			RecordWarning(new FontResolutionWarning(requestedName!, typeface.FamilyName, reason));
		return typeface;
	}

	/// <summary>
	/// Splits a semicolon-separated list, normalizes each name and drops empty results; null yields
	/// an empty set.
	/// </summary>
	private static HashSet<string> ParseFamilies(string? families)
		=> new((families ?? string.Empty).Split(';').Select(name => NormalizeFamily(name)).Where(name => name.Length > 0), StringComparer.Ordinal);

	/// <summary>
	/// Prefers the English name that FontMetrics2 finds before normalizing, so the hidden set and
	/// the lookups compare the same form.
	/// </summary>
	private static string NormalizeFamily(string family)
		=> FontMetrics.NormalizeFamilyName(FontMetrics2.FindByFamily(family)?.English ?? family);

	internal static void SetTestOverrides(string? families, bool embeddedFallback)
	{
		TestHiddenFamilies = ParseFamilies(families);
		TestEmbeddedFallback = embeddedFallback;
		// Cached answers depend on the hidden set, so they are cleared together with it.
		MissingNames.Clear();
	}

	internal static bool IsMissingFamily(string? name)
	{
		if (string.IsNullOrWhiteSpace(name)) return false;
		// Results are cached per exact name under ordinal comparison, so names that differ only in
		// case are evaluated separately.
		return MissingNames.GetOrAdd(name, IsUnresolvable);
	}

	private static bool IsUnresolvable(string family)
	{
		// A name registered through any instance, or covered by the localized alias table, never
		// counts as missing.
		if (RegisteredNames.ContainsKey(family) || ResolveLocalizedAlias(family) != null) return false;
		if (IsHidden(family)) return true;

		// Each probe is disposed on return; only the yes/no answer is kept.
		using var typeface = SKTypeface.FromFamilyName(family);
		if (typeface is not null)
		{
			if (FontMetrics2.OrdinalIgnoreCaseComparer.Instance.Equals(typeface.FamilyName, family) || MatchesExactFamily(family, typeface)) return false;
		}

		using var styled = ResolveLegacyWeight(family);
		return styled is null;
	}

	/// <summary>
	/// The empty-set check avoids normalizing names when no hidden families are configured.
	/// </summary>
	private static bool IsHidden(string family) => TestHiddenFamilies.Count > 0 && TestHiddenFamilies.Contains(NormalizeFamily(family));
}
