/*
 * Builds the license notice shown by the designer in English or French from the registration and
 * trial state, with no WPF layout involved, so it can be tested on its own.
 */
using Localization;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>Testable FR/EN license notice without WPF layout dependencies.</summary>
internal static class DesignerLicenseInfo
{
    internal const string PurchaseUrl="https://www.vendor.example/reports.web/buy.html";
    internal static string BuildMessage(bool registered,bool trial,string? email,int? remaining,bool english)
    {
        // Registration takes precedence over trial. Registered users get a prefix followed by the
        // email. Trial users get the remaining count between two strings, shown as 50 when it is
        // null. Everyone else gets a fixed text.
        var license=!registered?
            !trial?
                english?StringTable.GetString49():StringTable.GetString48():
                english?$"{StringTable.GetString52()}{remaining ?? 50}{StringTable.GetString53()}":$"{StringTable.GetString50()}{remaining ?? 50}{StringTable.GetString51()}":
            (english?StringTable.GetString55():StringTable.GetString54())+email;
        // Every variant ends with the same language-specific suffix and one shared closing string.
        return license+(english?StringTable.GetString57():StringTable.GetString56())+StringTable.GetString58();
    }
}
