/*
 * Tests image storage, cropping and background removal against real PNG files drawn with SkiaSharp
 * under a temporary root. Png draws a solid-colour image with an optional rectangle, and Size
 * decodes a file back to its width and height. Each test checks pixel sizes, file contents and
 * hashes, and the null results for missing files or files that are not images.
 */
using System.Security.Cryptography;
using PostcardDesk.Infrastructure;
using SkiaSharp;

namespace PostcardDesk.Tests.Infrastructure;

public class ImageTests
{
    /// <summary>A PNG of the given size filled with <paramref name="background"/>, with an optional rectangle drawn on it.</summary>
    private static string Png(string path, int width, int height, SKColor background, SKRectI? rect = null, SKColor rectColor = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(background);
            // The `{ } r` pattern takes the rectangle only when one was given; otherwise only the
            // background is drawn.
            if (rect is { } r) canvas.DrawRect(r, new SKPaint { Color = rectColor });
        }
        using var file = File.Create(path);
        bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    private static (int, int) Size(string path)
    {
        using var bitmap = SKBitmap.Decode(path);
        return (bitmap.Width, bitmap.Height);
    }

    [Fact]
    public async Task StoredImagesAreCopiedTurnedAndThumbnailed()
    {
        using var data = new TestData();
        var paths = new AppPaths(data.Root);
        var storage = new ImageStorage(paths);
        // The source is 800 by 600 with an uppercase ".PNG" extension. Its stored copy ends in
        // lowercase ".png" inside CollectionImagesDir.
        var source = Png(Path.Combine(data.Root, "in", "Scan.PNG"), 800, 600, SKColors.SteelBlue);

        var plain = await storage.SaveCollectionImageAsync(source);
        Assert.Equal(paths.CollectionImagesDir, Path.GetDirectoryName(plain.LocalPath));
        Assert.EndsWith(".png", plain.LocalPath);
        // With no rotation the file is copied byte for byte and its hash is the uppercase hex
        // SHA-256 of the source. No original is kept, and the thumbnail is 400 by 300, half of 800
        // by 600 here.
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(plain.LocalPath));
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(source))), plain.Sha256);
        Assert.Null(plain.OriginalPath);
        Assert.Equal((400, 300), Size(plain.ThumbnailPath!));

        // A rotation argument of -3 swaps width and height, giving 600 by 800 and a 300 by 400
        // thumbnail. The untouched source is kept at OriginalPath, and the hash now covers the
        // turned file.
        var turned = await storage.SaveCollectionImageAsync(source, -3);
        Assert.Equal((600, 800), Size(turned.LocalPath));
        Assert.Equal((300, 400), Size(turned.ThumbnailPath!));
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(turned.OriginalPath!));
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(turned.LocalPath))), turned.Sha256);

        // A file that is no image is still kept, unturned and without thumbnail.
        var text = Path.Combine(data.Root, "in", "photo");
        File.WriteAllText(text, "not an image");
        // The text file gets a ".jpg" extension and is kept with its content. It has no original
        // or thumbnail even though a rotation was asked for.
        var kept = await storage.SaveCollectionImageAsync(text, 1);
        Assert.EndsWith(".jpg", kept.LocalPath);
        Assert.Equal((null, null), (kept.OriginalPath, kept.ThumbnailPath));
        Assert.Equal("not an image", File.ReadAllText(kept.LocalPath));

        storage.DeleteIfExists(kept.LocalPath);
        // Called with an empty path to show that DeleteIfExists does not throw there.
        storage.DeleteIfExists("");
        Assert.False(File.Exists(kept.LocalPath));
    }

    [Fact]
    public void CropsAreClampedToTheImageAndFailuresGiveNull()
    {
        using var data = new TestData();
        var paths = new AppPaths(data.Root);
        Png(Path.Combine(paths.ImagesDir, "collection", "a.png"), 200, 100, SKColors.White);
        var cropper = new ImageCropper(paths);

        // A relative path is resolved under ImagesDir, while an absolute one is used as given. On
        // 200 by 100, the first crop starts at (50, 50) and takes 0.5 by 0.2, giving 100 by 20.
        // The second starts at (100, 50) and asks for the full size, which is clamped to the
        // remaining 100 by 50.
        var inside = cropper.CropToTemp(Path.Combine("collection", "a.png"), 0.25, 0.5, 0.5, 0.2);
        var beyond = cropper.CropToTemp(Path.Combine(paths.ImagesDir, "collection", "a.png"), 0.5, 0.5, 1.0, 1.0);
        try
        {
            Assert.Equal((100, 20), Size(inside!));
            Assert.Equal((100, 50), Size(beyond!));
            // A missing file and a file that is not an image both give null rather than an
            // exception.
            Assert.Null(cropper.CropToTemp("missing.png", 0, 0, 1, 1));
            File.WriteAllText(Path.Combine(paths.ImagesDir, "b.png"), "not an image");
            Assert.Null(cropper.CropToTemp("b.png", 0, 0, 1, 1));
        }
        finally
        {
            // The crops are written outside the test root, so they are deleted here even when an
            // assertion fails.
            File.Delete(inside!);
            File.Delete(beyond!);
        }
    }

    [Fact]
    public void ALightUniformBorderIsClearedButADarkOneIsLeft()
    {
        using var data = new TestData();
        var paths = new AppPaths(data.Root);
        var remover = new ImageBackgroundRemover(paths);
        // The card is white with a dark red rectangle from (10, 10) to (50, 30). The dark image
        // reverses this with white on black, and blank is a 3 by 3 white image.
        var card = Png(Path.Combine(paths.ImagesDir, "card.png"), 60, 40, SKColors.White, new SKRectI(10, 10, 50, 30), SKColors.DarkRed);
        Png(Path.Combine(paths.ImagesDir, "dark.png"), 60, 40, SKColors.Black, new SKRectI(10, 10, 50, 30), SKColors.White);
        Png(Path.Combine(paths.ImagesDir, "blank.png"), 3, 3, SKColors.White);

        // The result keeps the 60 by 40 size. Border pixel (2, 2) becomes fully transparent, while
        // (30, 20), inside the rectangle, keeps its colour.
        var result = remover.RemoveBackgroundToTemp(card);
        try
        {
            using var cut = SKBitmap.Decode(result!);
            Assert.Equal((60, 40), (cut.Width, cut.Height));
            Assert.Equal(0, cut.GetPixel(2, 2).Alpha);
            Assert.Equal(SKColors.DarkRed, cut.GetPixel(30, 20));
            // A dark border, the tiny all-white image and a missing file each give null.
            Assert.Null(remover.RemoveBackgroundToTemp("dark.png"));
            Assert.Null(remover.RemoveBackgroundToTemp("blank.png"));
            Assert.Null(remover.RemoveBackgroundToTemp("missing.png"));
        }
        finally
        {
            File.Delete(result!);
        }
    }
}
