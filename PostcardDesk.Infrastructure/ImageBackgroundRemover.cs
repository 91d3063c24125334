/*
 * Makes an image's background transparent when its border looks like a light, uniform backdrop. It
 * averages the colour of the perimeter pixels, then rejects the image if that average is too dark
 * or if too few border pixels lie close to it. Otherwise it flood-fills from every border pixel
 * into 4-connected neighbours whose colour stays within the flood tolerance of the average,
 * clearing each one. The result is written as a PNG to a temporary folder and its path is
 * returned. A missing or undecodable file, any rejection or any exception yields null.
 */
using PostcardDesk.Core.Images;
using SkiaSharp;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// Détourage basique : remplissage par diffusion depuis les bords vers les zones
/// quasi-uniformes.
/// </summary>
public class ImageBackgroundRemover : IImageBackgroundRemover
{
    // Distance RGB maximale à la couleur de bord moyenne pour étendre la diffusion.
    private const double FloodTolerance = 44;

    // Portes : bord assez clair et assez uniforme, sinon pas de détourage.
    private const double GuardTolerance = 40;
    /// <summary>
    /// Luminance is measured on the 0–255 scale using the 0.299/0.587/0.114 weights below.
    /// </summary>
    private const double MinLuminance = 200;
    /// <summary>
    /// At least 80% of the perimeter samples must be within GuardTolerance of the average.
    /// </summary>
    private const double MinUniformRatio = 0.8;
    private readonly AppPaths _paths;

    public ImageBackgroundRemover(AppPaths paths)
    {
        _paths = paths;
    }

    public string? RemoveBackgroundToTemp(string sourcePath)
    {
        try
        {
            // Relative paths are resolved under ImagesDir.
            var full = Path.IsPathRooted(sourcePath) ? sourcePath : Path.Combine(_paths.ImagesDir, sourcePath);
            if (!File.Exists(full))
            {
                return null;
            }

            using var decoded = SKBitmap.Decode(full);
            if (decoded is null)
            {
                return null;
            }

            // These are declared up front because the local functions below capture them. Each one
            // is assigned before the first function that reads it is called.
            long r, g, b;
            int n;
            byte br, bg, bb;
            int within, total;
            bool[] visited;
            Queue<int> queue;

            var width = decoded.Width;
            var height = decoded.Height;
            // Images narrower or shorter than 4 pixels are rejected.
            if (width < 4 || height < 4)
            {
                return null;
            }

            // Working in unpremultiplied RGBA means GetPixel returns the true colour, and a
            // cleared pixel gets zero alpha without altering any other pixel.
            using var bmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));

            void Sample(int x, int y)
            {
                var c = bmp.GetPixel(x, y);
                r += c.Red;
                g += c.Green;
                b += c.Blue;
                n++;
            }

            void Check(int x, int y)
            {
                if (Dist(bmp.GetPixel(x, y), br, bg, bb) <= GuardTolerance)
                {
                    within++;
                }

                total++;
            }

            // A pixel is marked visited only when it is accepted, so no pixel is enqueued twice. A
            // rejected pixel may be tested again from another neighbour, with the same result.
            void Push(int x, int y)
            {
                if (x < 0 || y < 0 || x >= width || y >= height)
                {
                    return;
                }

                var id = (y * width) + x;
                if (visited[id])
                {
                    return;
                }

                // Distance euclidienne RGB à la couleur de bord moyenne.
                if (Dist(bmp.GetPixel(x, y), br, bg, bb) <= FloodTolerance)
                {
                    visited[id] = true;
                    queue.Enqueue(id);
                }
            }

            // Recopie en RGBA non prémultiplié sur fond transparent.
            using (var canvas = new SKCanvas(bmp))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(decoded, 0, 0);
            }

            // Couleur de fond : moyenne des pixels du périmètre.
            r = 0;
            g = 0;
            b = 0;
            n = 0;
            // The loops cover each corner twice, giving 2×width + 2×height samples. For example, a
            // 100×50 image yields 300 samples.
            for (var x = 0; x < width; x++)
            {
                Sample(x, 0);
                Sample(x, height - 1);
            }

            for (var y = 0; y < height; y++)
            {
                Sample(0, y);
                Sample(width - 1, y);
            }

            // Integer division truncates each channel average.
            br = (byte)(r / n); bg = (byte)(g / n); bb = (byte)(b / n);

            // Porte : fond trop sombre → pas de détourage.
            if ((0.299 * br) + (0.587 * bg) + (0.114 * bb) < MinLuminance)
            {
                return null;
            }

            within = 0;
            total = 0;
            for (var x = 0; x < width; x++)
            {
                Check(x, 0);
                Check(x, height - 1);
            }

            for (var y = 0; y < height; y++)
            {
                Check(0, y);
                Check(width - 1, y);
            }

            // Porte : bord pas assez uniforme → pas de détourage.
            if (within < total * MinUniformRatio)
            {
                return null;
            }

            visited = new bool[width * height];
            queue = new Queue<int>();

            // Diffusion amorcée sur tout le périmètre.
            for (var x = 0; x < width; x++)
            {
                Push(x, 0);
                Push(x, height - 1);
            }

            for (var y = 0; y < height; y++)
            {
                Push(0, y);
                Push(width - 1, y);
            }

            var fill = 0;
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                // The id is decoded back into coordinates. For example, with a width of 100, id
                // 250 gives x = 50 and y = 2.
                var x = id % width;
                var y = id / width;
                // Pixels are always compared with the border average, not with their neighbour, so
                // a gradient stops the fill once it drifts more than 44 away.
                bmp.SetPixel(x, y, SKColors.Transparent);
                fill++;
                Push(x - 1, y);
                Push(x + 1, y);
                Push(x, y - 1);
                Push(x, y + 1);
            }

            // Rien n'a été effacé : pas de fichier produit.
            if (fill == 0)
            {
                return null;
            }

            using var img = SKImage.FromBitmap(bmp);
            // PNG keeps the alpha channel that the fill produced.
            using var data = img.Encode(SKEncodedImageFormat.Png, 100);
            var dir = Path.Combine(Path.GetTempPath(), "PostcardDesk");
            Directory.CreateDirectory(dir);
            var dest = Path.Combine(dir, $"detour_{Guid.NewGuid():N}.png");
            using var fs = File.Create(dest);
            data.SaveTo(fs);
            return dest;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This is the Euclidean RGB distance, which ranges from 0 to about 441.7. For example,
    /// (255,255,255) against an average of (230,230,230) gives about 43.3: the pixel is flooded,
    /// but it does not count as uniform under the guard.
    /// </summary>
    private static double Dist(SKColor c, byte r, byte g, byte b)
    {
        var dr = c.Red - r;
        var dg = c.Green - g;
        var db = c.Blue - b;
        return Math.Sqrt((dr * dr) + (dg * dg) + (db * db));
    }
}
