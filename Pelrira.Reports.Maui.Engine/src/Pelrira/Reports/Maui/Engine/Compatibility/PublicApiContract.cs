/*
 * Reflects over an assembly's exported types under a namespace prefix and turns each one into a
 * record of its kind, full name and sorted member signature strings. Capture returns the records
 * in ordinal name order. Fingerprint flattens any such list into text and hashes it, so two
 * captures of an unchanged surface give the same hash. Members, Parameters and Signature build the
 * text forms that go into the records.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>Stable inspectable representation of one public migration type.</summary>
public sealed record PublicApiTypeContract(string Name, string Kind, IReadOnlyList<string> Members);

/// <summary>Captures and fingerprints public API surfaces.</summary>
public static class PublicApiContract
{
    public static IReadOnlyList<PublicApiTypeContract> Capture(Assembly assembly, string namespacePrefix)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentException.ThrowIfNullOrWhiteSpace(namespacePrefix);

        // Prefix matching is plain and ordinal, so "Foo" also matches types in "FooBar";
        // global-namespace types have a null namespace and are skipped.
        return assembly.ExportedTypes
            .Where(t => t.Namespace?.StartsWith(namespacePrefix, StringComparison.Ordinal) == true)
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .Select(t => new PublicApiTypeContract(t.FullName!, Kind(t), Members(t)))
            .ToArray();
    }

    public static string Fingerprint(IEnumerable<PublicApiTypeContract> contract)
    {
        ArgumentNullException.ThrowIfNull(contract);
        // Sorts again so the hash does not depend on input order; each type becomes a "kind name"
        // line followed by its members indented two spaces, all joined with \n.
        string payload = string.Join("\n", contract
            .OrderBy(t => t.Name, StringComparer.Ordinal)
            .SelectMany(t => new[] { t.Kind + " " + t.Name }.Concat(t.Members.Select(m => "  " + m))));
        // SHA-256 over the UTF-8 text, returned as 64 uppercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(payload)));
    }

    private static IReadOnlyList<string> Members(Type type)
    {
        List<string> members = [];
        members.AddRange(type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Select(c => "ctor(" + Parameters(c.GetParameters()) + ")"));
        members.AddRange(type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Select(p => $"property {Signature(p.PropertyType)} {p.Name} {{ {(p.CanRead ? "get;" : "")}{(p.CanWrite ? "set;" : "")} }}"));
        members.AddRange(type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Where(m => !m.IsSpecialName)
            .Select(m => $"method {Signature(m.ReturnType)} {m.Name}({Parameters(m.GetParameters())})"));
        if (type.IsEnum)
        {
            // Enum members also record their numeric value, so renumbering an enum changes the
            // fingerprint.
            members.AddRange(Enum.GetNames(type).Select(n => $"field {n}={Convert.ToInt64(Enum.Parse(type, n))}"));
        }
        return members.OrderBy(m => m, StringComparer.Ordinal).ToArray();
    }

    private static string Parameters(IEnumerable<ParameterInfo> parameters) => string.Join(",", parameters.Select(p => Signature(p.ParameterType) + " " + p.Name + (p.HasDefaultValue ? "?" : "")));

    private static string Signature(Type type)
    {
        if (type.IsByRef)
        {
            return Signature(type.GetElementType()!) + "&";
        }

        if (type.IsArray)
        {
            return Signature(type.GetElementType()!) + "[]";
        }

        if (type.IsGenericType)
        {
            // Strips the arity suffix, so List`1 of String becomes
            // System.Collections.Generic.List<System.String>.
            string definition = type.GetGenericTypeDefinition().FullName!.Split('`')[0];
            string arguments = string.Join(", ", type.GetGenericArguments().Select(Signature));
            return definition + "<" + arguments + ">";
        }

        // Generic type parameters have no FullName, so they fall back to their bare name, such as
        // T.
        return type.FullName ?? type.Name;
    }

    /// <summary>
    /// Order matters here: interfaces are abstract and enums are value types, so those checks come
    /// first; static classes appear as abstract and sealed in metadata.
    /// </summary>
    private static string Kind(Type type) => type.IsInterface
        ? "interface"
        : type.IsEnum
            ? "enum"
            : type.IsValueType
                ? "struct"
                : type.IsAbstract && type.IsSealed
                    ? "static class"
                    : "class";
}
