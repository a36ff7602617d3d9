using System;
using System.IO;
using Localization;
using Pelrira.Reports.Maui.Engine.Licensing;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// Rebases constant user-profile prefixes under an isolated writable test root.
/// </summary>
internal static class DesignerStateLocation
{
    internal const string TestStateVariable="PELRIRA_REPORTS_WPF_TEST_STATE_DIR";
    internal static string UserRoot=>Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData),StringTable.GetString64());
    internal static string? TestRoot
    {
        get
        {
            var value=Environment.GetEnvironmentVariable(StringTable.GetString72());
            // A relative or blank variable is ignored, so the redirect only happens with an
            // absolute root.
            return !string.IsNullOrWhiteSpace(value)&&Path.IsPathFullyQualified(value)
                ? Path.GetFullPath(value):null;
        }
    }

    /// <summary>Redirects only paths already rooted in the current user's profile.</summary>
    internal static string Resolve(string userPath)
    {
        var root=TestRoot;
        if(root==null)return userPath;
        // The trailing separator stops a sibling folder that shares the prefix from matching.
        var userRoot=UserRoot.TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
        var full=Path.GetFullPath(userPath);
        // Paths outside the user root come back unchanged. Paths inside keep their relative tail
        // under the test root.
        return !full.StartsWith(userRoot,StringComparison.OrdinalIgnoreCase)
            ? userPath : Path.Combine(root,full[userRoot.Length..]);
    }

    /// <summary>
    /// For desktop distributions, keeps trial accounting outside the isolated settings root
    /// so deleting UI preferences cannot reset the fixed 50 successful WPF saves.
    /// </summary>
    internal static string ResolveTrialStore(string userPath)=>
        ReportsProductInfo.IsDesktopDistribution ? userPath : Resolve(userPath);
}
