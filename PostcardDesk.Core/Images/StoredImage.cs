namespace PostcardDesk.Core.Images;

/// <summary>Résultat de l'import d'une image dans le stockage local.</summary>
public record StoredImage(string LocalPath, string Sha256, string? ThumbnailPath = null, string? OriginalPath = null);
