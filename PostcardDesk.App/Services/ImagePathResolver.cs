using System.IO;

namespace PostcardDesk.App.Services;

/// <summary>Résout un chemin image stocké en relatif (« images/xxx.jpg ») en absolu sous le dossier racine des images.</summary>
public static class ImagePathResolver
{
    /// <summary>Dossier racine des images (défini au démarrage).</summary>
    public static string? ImagesRoot { get; set; }

    public static string? Resolve(string? localPath)
    {
        if (string.IsNullOrWhiteSpace(localPath)) return null;
        if (Path.IsPathRooted(localPath)) return localPath;
        // Rooted paths pass through unchanged. A relative path stays relative while ImagesRoot is
        // unset; with root R, "images/a.jpg" becomes R/images/a.jpg.
        return ImagesRoot is not null ? Path.Combine(ImagesRoot, localPath) : localPath;
    }
}
