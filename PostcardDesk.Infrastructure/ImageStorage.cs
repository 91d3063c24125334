/*
 * Copies an imported picture into the collection folder under a new GUID name, optionally rotating
 * it by quarter turns while keeping an unrotated copy. It then writes a JPEG thumbnail and hashes
 * the stored file. The returned StoredImage carries the stored path, its uppercase hex SHA-256,
 * and the thumbnail and original paths, either of which is null when that file was not produced.
 */
using System.Security.Cryptography;
using PostcardDesk.Core.Images;
using SkiaSharp;

namespace PostcardDesk.Infrastructure;

public class ImageStorage : IImageStorage
{
    /// <summary>
    /// This is the maximum thumbnail edge length in pixels. Smaller images keep their size.
    /// </summary>
    private const int ThumbnailLongestSide = 400;
    private readonly AppPaths _paths;

    public ImageStorage(AppPaths paths)
    {
        _paths = paths;
    }

    public async Task<StoredImage> SaveCollectionImageAsync(string sourcePath, int rotationQuarterTurns = 0,
        CancellationToken ct = default)
    {
        Directory.CreateDirectory(_paths.CollectionImagesDir);
        Directory.CreateDirectory(_paths.ThumbnailsDir);

        // The source extension is kept and lowercased, and .jpg is used when there is none.
        var ext = Path.GetExtension(sourcePath);
        if (string.IsNullOrWhiteSpace(ext))
        {
            ext = ".jpg";
        }

        ext = ext.ToLowerInvariant();
        var id = Guid.NewGuid().ToString("N");
        var targetPath = Path.Combine(_paths.CollectionImagesDir, id + ext);

        await using (var src = File.OpenRead(sourcePath))
        await using (var dst = File.Create(targetPath))
        {
            await src.CopyToAsync(dst, ct);
        }

        // Copie de l'original conservée avant rotation.
        string? originalPath = null;
        // Any integer is normalized into 0..3. For example, -1 becomes 3 and 5 becomes 1.
        var quarters = (rotationQuarterTurns % 4 + 4) % 4;
        if (quarters != 0)
        {
            originalPath = Path.Combine(_paths.CollectionImagesDir, id + ".orig" + ext);
            File.Copy(targetPath, originalPath, overwrite: true);

            // If rotation fails, the stored file keeps its unrotated content and the now-redundant
            // .orig copy is removed.
            if (!TryRotateInPlace(targetPath, quarters))
            {
                if (File.Exists(originalPath))
                {
                    File.Delete(originalPath);
                }

                originalPath = null;
            }
        }

        // The thumbnail is built from the stored, possibly rotated, file. A failure leaves it null
        // rather than throwing.
        var thumbnailPath = TryGenerateThumbnail(targetPath, id);

        // Empreinte SHA-256 de l'image stockée.
        await using var fs = File.OpenRead(targetPath);
        var hash = await SHA256.HashDataAsync(fs, ct);
        var sha = Convert.ToHexString(hash);

        return new StoredImage(targetPath, sha, thumbnailPath, originalPath);
    }

    /// <summary>
    /// A blank or missing path is ignored.
    /// </summary>
    public void DeleteIfExists(string localPath)
    {
        if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath))
        {
            File.Delete(localPath);
        }
    }

    private static bool TryRotateInPlace(string path, int quarters)
    {
        try
        {
            // The whole image is decoded into memory first, so the same path can then be
            // overwritten with the rotated JPEG at quality 92.
            using var decoded = SKBitmap.Decode(path);
            if (decoded is null)
            {
                return false;
            }

            using var rotated = Rotate(decoded, quarters);
            using var image = SKImage.FromBitmap(rotated);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 92);
            using var fs = File.Create(path);
            data.SaveTo(fs);
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Rotation par quarts de tour : largeur et hauteur sont permutées pour 1 et 3 quarts.
    private static SKBitmap Rotate(SKBitmap src, int quarters)
    {
        if (quarters == 0)
        {
            return src.Copy();
        }

        var swap = quarters is 1 or 3;
        // For 1 and 3 quarter turns the dimensions swap. For example, a 400×300 source rotated by
        // 1 quarter turn produces a 300×400 bitmap.
        var dst = new SKBitmap(swap ? src.Height : src.Width, swap ? src.Width : src.Height);
        using var canvas = new SKCanvas(dst);
        // The image is rotated around its centre: the origin moves to the centre of the
        // destination, the canvas rotates, and the source is drawn offset by half its own size.
        canvas.Translate(dst.Width / 2f, dst.Height / 2f);
        canvas.RotateDegrees(quarters * 90);
        canvas.Translate(-src.Width / 2f, -src.Height / 2f);
        canvas.DrawBitmap(src, 0, 0);
        return dst;
    }

    private string? TryGenerateThumbnail(string sourcePath, string id)
    {
        try
        {
            using var decoded = SKBitmap.Decode(sourcePath);
            if (decoded is null || decoded.Width == 0 || decoded.Height == 0)
            {
                return null;
            }

            var longest = Math.Max(decoded.Width, decoded.Height);
            // For example, a 1600×1200 image gets a scale of 0.25, giving a 400×300 thumbnail.
            // Math.Max keeps each side at least 1 pixel.
            var scale = longest > ThumbnailLongestSide ? ThumbnailLongestSide / (double)longest : 1.0;
            var width = Math.Max(1, (int)Math.Round(decoded.Width * scale));
            var height = Math.Max(1, (int)Math.Round(decoded.Height * scale));

            using var resized = decoded.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest));
            if (resized is null)
            {
                return null;
            }

            // The thumbnail is named after the image id with a .thumb.jpg suffix and is encoded as
            // JPEG at quality 80.
            var thumbPath = Path.Combine(_paths.ThumbnailsDir, id + ".thumb.jpg");
            using var image = SKImage.FromBitmap(resized);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);
            using var fs = File.Create(thumbPath);
            data.SaveTo(fs);
            return thumbPath;
        }
        catch
        {
            return null;
        }
    }
}
