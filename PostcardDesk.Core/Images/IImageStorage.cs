namespace PostcardDesk.Core.Images;

public interface IImageStorage
{
    // Re-encodes the image into a single managed copy (drops EXIF, enforces a sane
    // resolution cap), optionally rotated by quarter-turns CW first,
    // and records metadata.
    Task<StoredImage> SaveCollectionImageAsync(string sourcePath, int rotationQuarterTurns = 0, CancellationToken ct = default);

    /// <summary>
    /// No error when the file is already gone.
    /// </summary>
    void DeleteIfExists(string localPath);
}
