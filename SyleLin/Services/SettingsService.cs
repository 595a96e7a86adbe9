/*
 * Keeps AppSettings in settings.json in the app data directory. The constructor creates the
 * directory and loads the file, so Settings is set before anyone uses it. Load writes a default
 * file when none exists, Save writes indented JSON, and Reset saves fresh defaults.
 */
using System.IO;
using System.Text.Json;
using SketchyLibrary;
using SketchyLibrary.Models;
using SketchyLibrary.Services.Logger;

namespace SyleLin.Services;

public class SettingsService : ISettingsService
{
    private readonly string _path;
    
    public AppSettings Settings { get; private set; }

    public SettingsService()
    {
        var dir = SketchyHelpers.AppDataDirectory;
        Directory.CreateDirectory(dir);

        _path = Path.Combine(dir, "settings.json");
        Load();
    }

    public void Load()
    {
        if (File.Exists(_path))
        {
            var json = File.ReadAllText(_path);
            // A file whose content is the JSON literal null deserializes to null, which leaves
            // Settings null.
            Settings = JsonSerializer.Deserialize<AppSettings>(json);
        }
        else
        {
            Settings = new AppSettings();
            Save();
        }
        SketchyLogger.Log().Information("Settings loaded");
    }

    public void Save()
    {
        var json = JsonSerializer.Serialize(Settings, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_path, json);
        SketchyLogger.Log().Information("Settings Saved");
    }
    
    public void Reset()
    {
        SketchyLogger.Log().Information("Setting & Profile Data Deleted.");
        Settings = new AppSettings();
        Save();
    }
}
