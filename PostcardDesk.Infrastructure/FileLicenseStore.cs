using System.Text.Json;
using PostcardDesk.Core.Licensing;

namespace PostcardDesk.Infrastructure;

/// <summary>Licence de ce poste, en JSON dans data/license.json.</summary>
public class FileLicenseStore : ILicenseStore
{
    private readonly AppPaths _paths;

    public FileLicenseStore(AppPaths paths)
    {
        _paths = paths;
    }

    private string FilePath => Path.Combine(_paths.DataDir, "license.json");

    /// <summary>
    /// Null when no file exists or it cannot be read; what it holds is checked by the engine.
    /// </summary>
    public StoredLicense? Load()
    {
        try
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(FilePath)) : null;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(StoredLicense license)
    {
        Directory.CreateDirectory(_paths.DataDir);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(license));
    }

    public void Clear()
    {
        if (File.Exists(FilePath))
        {
            File.Delete(FilePath);
        }
    }
}
