using System.Text.RegularExpressions;
using Buffers;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Provides methods for extracting property descriptors from framework source code.
/// </summary>
/// <remarks>This class is intended for scenarios where property metadata must be programmatically retrieved from
/// source files for purposes such as code analysis, documentation generation, or tooling support. It recognizes property
/// declarations annotated with framework attributes and extracts category, description, and default value
/// information.</remarks>
public static class FrameworkPropertyDescriptorExtractor
{
    /// <summary>
    /// Attribute blocks are taken only when they come right before "public". A closing bracket
    /// inside an attribute argument ends the block early. Any public member with a type and a name
    /// matches, fields and methods included.
    /// </summary>
    private static readonly Regex DescriptorRegex = new(
        @"(?<attrs>(?:\[[^\]]+\]\s*)*)\s*public\s+(?<type>[\w<>,\.\?\[\]]+)\s+(?<name>\w+)\s*", // NOSONAR
        RegexOptions.Compiled | RegexOptions.Singleline);

    private static readonly Regex CategoryRegex = new(
        @"Category\s*=\s*""(?<value>[^""]*)""", // NOSONAR
        RegexOptions.Compiled);

    private static readonly Regex DescriptionRegex = new(
        @"Description\s*=\s*""(?<value>[^""]*)""", // NOSONAR
        RegexOptions.Compiled);

    /// <summary>
    /// Unlike the other captures, this one accepts backslash escapes, so \" inside the value does
    /// not end it. The escapes are kept as written, not unescaped.
    /// </summary>
    private static readonly Regex DefaultValueRegex = new(
        @"DefaultValue\s*=\s*""(?<value>(?:[^""\\]|\\.)*)""", // NOSONAR
        RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Extracts property descriptors from the specified source code.
    /// </summary>
    /// <remarks>The Category, Description and DefaultValue arguments of the attributes preceding a property are used
    /// to obtain category, description, and default value.</remarks>
    /// <param name="source">The source code to analyze. Must not be null.</param>
    /// <returns>A read-only list of property descriptors found in the source code. The list is empty if no properties
    /// are detected.</returns>
    public static IReadOnlyList<FrameworkPropertyDescriptor> Extract(string source)
    {
        Helpers.ThrowIfNull(source);

        // DisplayName and PropertyName both come from the member name. A missing Category,
        // Description or DefaultValue becomes an empty string.
        return DescriptorRegex.Matches(source)
            .Cast<Match>()
            .Select(match =>
            {
                string attributes = match.Groups["attrs"].Value;
                return new FrameworkPropertyDescriptor(
                    match.Groups["name"].Value,
                    match.Groups["name"].Value,
                    match.Groups["type"].Value,
                    Capture(CategoryRegex, attributes),
                    Capture(DescriptionRegex, attributes),
                    Capture(DefaultValueRegex, attributes).Trim());
            })
            .ToArray();
    }

    /// <summary>
    /// Only the first match in the attribute text counts, so a later attribute with the same
    /// argument is ignored.
    /// </summary>
    private static string Capture(Regex regex, string source)
    {
        Match match = regex.Match(source);
        return match.Success ? match.Groups["value"].Value : string.Empty;
    }
}
