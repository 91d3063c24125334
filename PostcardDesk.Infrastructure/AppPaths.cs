/*
 * Resolves a single data root and derives the application's file and folder locations from it, so
 * services sharing an instance agree on where data lives. EnsureDirectories creates the folders
 * the services write into.
 */
namespace PostcardDesk.Infrastructure;

/// <summary>Racine des donnees de l'application (surchargeable via variable d'environnement).</summary>
public class AppPaths
{
    public string Root { get; }

    /// <summary>
    /// Every path here is recomputed from Root on each access; nothing is cached or checked for
    /// existence.
    /// </summary>
    public string DataDir => Path.Combine(Root, "data");
    public string Database => Path.Combine(DataDir, "postcarddesk.db");
    public string CatalogDatabase => Path.Combine(DataDir, "catalog.db");
    public string UserDatabase => Path.Combine(DataDir, "user.db");
    public string CatalogVersionFile => Path.Combine(DataDir, "catalog.version");
    public string CatalogHashFile => Path.Combine(DataDir, "catalog.hash");
    public string StagedCatalogDatabase => Path.Combine(DataDir, "catalog.db.incoming");
    public string PendingCatalogVersionFile => Path.Combine(DataDir, "catalog.version.incoming");
    public string ImagesDir => Path.Combine(Root, "images");
    public string ReferenceImagesDir => Path.Combine(ImagesDir, "reference");
    public string CollectionImagesDir => Path.Combine(ImagesDir, "collection");
    public string ThumbnailsDir => Path.Combine(ImagesDir, "thumbnails");
    public string BackupsDir => Path.Combine(Root, "backups");
    public string DocumentsDir => Path.Combine(Root, "documents");
    public string SettingsFile => Path.Combine(Root, "settings.json");
    public string CrashLogFile => Path.Combine(Root, "crash.log");

    public AppPaths(string? rootOverride = null)
    {
        // Precedence is the explicit argument, then the environment variable, then a PostcardDesk
        // folder under the roaming application data folder. A variable that is set but empty falls
        // through to the default.
        Root = rootOverride
            ?? (Environment.GetEnvironmentVariable("POSTCARDDESK_DATA_ROOT") is { Length: > 0 } env ? env : null)
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PostcardDesk");
    }

    public void EnsureDirectories()
    {
        // CreateDirectory does nothing for a folder that already exists. Creating the image
        // subfolders also creates ImagesDir and Root, but the settings and crash log files are
        // never created here.
        foreach (var dir in new[] { DataDir, ReferenceImagesDir, CollectionImagesDir, ThumbnailsDir, BackupsDir, DocumentsDir })
        {
            Directory.CreateDirectory(dir);
        }
    }
}
