using System.Text.Json;
using PostcardDesk.Core.Settings;

namespace PostcardDesk.Infrastructure;

/// <summary>Réglages de l'utilisateur, en JSON dans settings.json à la racine des données.</summary>
public class JsonSettingsStore : ISettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly AppPaths _paths;

    public JsonSettingsStore(AppPaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// Defaults on a first run or when the file cannot be read.
    /// </summary>
    public AppSettings Load()
    {
        try
        {
            return File.Exists(_paths.SettingsFile)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_paths.SettingsFile), Options) ?? new AppSettings()
                : new AppSettings();
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return new AppSettings();
        }
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(_paths.Root);
        File.WriteAllText(_paths.SettingsFile, JsonSerializer.Serialize(settings, Options));
    }
}
