using PostcardDesk.Core.Images;
using SkiaSharp;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// Recadrage d'image (SkiaSharp) : extrait une zone de l'image vers un fichier temporaire.
/// </summary>
public class ImageCropper : IImageCropper
{
    private readonly AppPaths _paths;

    public ImageCropper(AppPaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// Recadre la zone relative <paramref name="relX"/>,<paramref name="relY"/> + w/h normalisés [0..1] de l'image, écrit le résultat en JPEG dans un dossier temporaire.
    /// </summary>
    public string? CropToTemp(string sourcePath, double relX, double relY, double relW, double relH)
    {
        try
        {
            var full = Path.IsPathRooted(sourcePath) ? sourcePath : Path.Combine(_paths.ImagesDir, sourcePath);
            if (!File.Exists(full))
            {
                return null;
            }

            using var src = SKBitmap.Decode(full);
            if (src is null)
            {
                return null;
            }

            // Bornage : une zone hors image est ramenée à la zone valide, sans exception.
            var x = (int)Math.Round(relX * src.Width);
            var y = (int)Math.Round(relY * src.Height);
            var w = (int)Math.Round(relW * src.Width);
            var h = (int)Math.Round(relH * src.Height);
            x = Math.Clamp(x, 0, src.Width - 1);
            y = Math.Clamp(y, 0, src.Height - 1);
            // Width and height are clamped after x and y, so the rectangle always lies within the
            // image and is at least 1×1.
            w = Math.Clamp(w, 1, src.Width - x);
            h = Math.Clamp(h, 1, src.Height - y);

            // The output is always JPEG, so any transparency in the source is lost.
            using var dest = new SKBitmap(w, h);
            if (!src.ExtractSubset(dest, new SKRectI(x, y, x + w, y + h)))
            {
                return null;
            }

            using var image = SKImage.FromBitmap(dest);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 92);

            var dir = Path.Combine(Path.GetTempPath(), "PostcardDesk");
            Directory.CreateDirectory(dir);
            var target = Path.Combine(dir, $"crop_{Guid.NewGuid():N}.jpg");
            using var fs = File.Create(target);
            data.SaveTo(fs);
            return target;
        }
        catch
        {
            return null;
        }
    }
}
