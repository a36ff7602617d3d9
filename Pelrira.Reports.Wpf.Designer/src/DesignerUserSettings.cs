/*
 * Holds the designer's window size, pane widths, zoom, UI language, icon options and recent files,
 * and stores them as JSON under the user's local application data. DesignerStateLocation.Resolve
 * redirects that path when a test root is set. Load never throws: a missing or malformed file
 * yields defaults, and out-of-range values are reset one by one. Save writes through a temporary
 * file and silently ignores failures. AddRecent and RemoveRecent save after every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Localization;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// Persists the designer's window layout, zoom, language and recent files; invalid values revert to defaults.
/// </summary>
public sealed class DesignerUserSettings
{
    public double WindowWidth { get; set; } = 1440;
    public double WindowHeight { get; set; } = 900;
    public bool IsMaximized { get; set; }
    public double ToolsWidth { get; set; } = 190;
    public double PropertiesWidth { get; set; } = 450;
    public double Zoom { get; set; } = 1;
    public string UiLanguage { get; set; } = StringTable.GetString75();
    public bool LargeIcons { get; set; }
    public bool ShowToolbarText { get; set; }
    public List<string> RecentFiles { get; set; } = [];

    /// <summary>
    /// Recomputed on every access, so the test redirect is read each time.
    /// </summary>
    private static string SettingsPath => DesignerStateLocation.Resolve(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            StringTable.GetString64(),StringTable.GetString73(),StringTable.GetString74()));

    public static DesignerUserSettings Load()
    {
        // Any read or parse failure returns a fresh default instance.
        try
        {
            var settings=File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<DesignerUserSettings>(File.ReadAllText(SettingsPath))
                    ?? new DesignerUserSettings()
                : new DesignerUserSettings();
            // A JSON null for the list would otherwise leave it null and break AddRecent.
            settings.RecentFiles??=[];
            // Below-minimum or non-finite sizes go back to the default, not the minimum; a width
            // of 800 becomes 1440.
            if(!double.IsFinite(settings.WindowWidth)||settings.WindowWidth<900)settings.WindowWidth=1440;
            if(!double.IsFinite(settings.WindowHeight)||settings.WindowHeight<600)settings.WindowHeight=900;
            if(!double.IsFinite(settings.ToolsWidth)||settings.ToolsWidth<120)settings.ToolsWidth=190;
            if(!double.IsFinite(settings.PropertiesWidth)||settings.PropertiesWidth<220)settings.PropertiesWidth=450;
            if(!double.IsFinite(settings.Zoom))settings.Zoom=1;
            // Any language other than the two accepted values falls back to the default.
            if(settings.UiLanguage!=StringTable.GetString75()&&settings.UiLanguage!=StringTable.GetString76())
                settings.UiLanguage=StringTable.GetString75();
            return settings;
        }
        catch{return new();}
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            var replacement=SettingsPath+StringTable.GetString77()+Guid.NewGuid().ToString(StringTable.GetString78())+StringTable.GetString79();
            try
            {
                File.WriteAllText(replacement,JsonSerializer.Serialize(this,
                    new JsonSerializerOptions{WriteIndented=true}));
                // The settings file is replaced in one move, only after the full JSON has been
                // written.
                File.Move(replacement,SettingsPath,overwrite:true);
            }
            finally
            {
                // Runs whether or not the move succeeded; after a successful move the temporary
                // file is already gone.
                if(File.Exists(replacement))File.Delete(replacement);
            }
        }
        catch{}
    }
    public void AddRecent(string filePath)
    {
        // Removing case-insensitively first means re-adding a file moves it to the top instead of
        // duplicating it. The list is then capped at the 10 newest entries.
        RecentFiles.RemoveAll(item=>string.Equals(item,filePath,StringComparison.OrdinalIgnoreCase));
        RecentFiles.Insert(0,filePath);
        if(RecentFiles.Count>10)RecentFiles.RemoveRange(10,RecentFiles.Count-10);
        Save();
    }
    public void RemoveRecent(string filePath)
    {
        RecentFiles.RemoveAll(item=>string.Equals(item,filePath,StringComparison.OrdinalIgnoreCase));
        Save();
    }
}
