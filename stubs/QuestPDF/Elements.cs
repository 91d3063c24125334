// Stands in for QuestPDF (not served by the package registry): the layout engine behind the fluent API.
// Each element measures its height for a width, draws itself in a box, and splits where a page ends;
// PdfWriter breaks the content into pages first, then draws every page with SkiaSharp's PDF back end.
using QuestPDF.Fluent;
using SkiaSharp;

namespace QuestPDF.Infrastructure;

internal abstract class Element
{
    protected const float Eps = 0.01f;

    /// <summary>Height taken at this width.</summary>
    public abstract float Height(float width);

    /// <summary>Width actually needed within <paramref name="width"/> (for alignment).</summary>
    public virtual float Width(float width) => width;

    public abstract void Draw(SKCanvas canvas, float x, float y, float width, float height);

    /// <summary>The part that fits in <paramref name="space"/> (null: none) and the part left for the next page
    /// (null: none). With <paramref name="force"/>, at the top of an empty page, something is always placed,
    /// clipped if too tall. Atomic by default.</summary>
    public virtual (Element? Fits, Element? Next) Split(float width, float space, bool force)
        => force || Height(width) <= space + Eps ? (this, null) : (null, this);

    protected static void Fill(SKCanvas canvas, SKRect rect, string color)
    {
        using var paint = new SKPaint { Color = SKColor.Parse(color), IsAntialias = true };
        canvas.DrawRect(rect, paint);
    }

    /// <summary>Widths of constant and relative parts: constants first, the rest shared by weight.</summary>
    protected static float[] Widths(IReadOnlyList<(float Constant, float Relative)> parts, float width)
    {
        var free = width - parts.Sum(p => p.Constant);
        var weight = parts.Sum(p => p.Relative);
        return parts.Select(p => p.Constant + (weight > 0 ? free * p.Relative / weight : 0)).ToArray();
    }
}

/// <summary>A slot holding one child, inset on each side; the plain slot and the base of the decorations.</summary>
internal class Box : Element, IContainer
{
    public Element? Child;
    protected float Left, Top, Right, Bottom;
    /// <summary>True when the box never splits over pages.</summary>
    protected bool Whole;

    public override float Height(float width) => Top + Bottom + (Child?.Height(width - Left - Right) ?? 0);

    public override float Width(float width) => Left + Right + (Child?.Width(width - Left - Right) ?? 0);

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
        => Child?.Draw(canvas, x + Left, y + Top, width - Left - Right, height - Top - Bottom);

    /// <summary>The decoration repeats around each part of a child split over pages.</summary>
    public override (Element? Fits, Element? Next) Split(float width, float space, bool force)
    {
        if (Child is null || Whole) return base.Split(width, space, force);
        var (fits, rest) = Child.Split(width - Left - Right, space - Top - Bottom, force);
        return (fits is null ? null : With(fits), rest is null ? null : With(rest));
    }

    private Box With(Element child)
    {
        var box = (Box)MemberwiseClone();
        box.Child = child;
        return box;
    }
}

internal sealed class Padding : Box
{
    public Padding(float left, float top, float right, float bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);
}

internal sealed class FixedHeight : Box
{
    private readonly float size;

    public FixedHeight(float size) => (this.size, Whole) = (size, true);

    public override float Height(float width) => size;
}

internal sealed class AlignRight : Box
{
    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        var needed = Math.Min(width, Child?.Width(width) ?? 0);
        Child?.Draw(canvas, x + width - needed, y, needed, height);
    }
}

internal sealed class Background(string color) : Box
{
    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        Fill(canvas, SKRect.Create(x, y, width, height), color);
        base.Draw(canvas, x, y, width, height);
    }
}

/// <summary>A frame drawn inside the box, over its content.</summary>
internal sealed class Border(float size) : Box
{
    public string Color = "#000000";

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        base.Draw(canvas, x, y, width, height);
        using var paint = new SKPaint { Color = SKColor.Parse(Color), Style = SKPaintStyle.Stroke, StrokeWidth = size, IsAntialias = true };
        canvas.DrawRect(x + size / 2, y + size / 2, width - size, height - size, paint);
    }
}

/// <summary>Items stacked top to bottom with a gap between them; splits between items, or inside the item
/// that crosses the page end.</summary>
internal sealed class Column : Element
{
    public List<Element> Items = [];
    public float Gap;

    public override float Height(float width) => Items.Sum(i => i.Height(width)) + Gap * Math.Max(0, Items.Count - 1);

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        foreach (var item in Items)
        {
            var h = item.Height(width);
            item.Draw(canvas, x, y, width, h);
            y += h + Gap;
        }
    }

    public override (Element? Fits, Element? Next) Split(float width, float space, bool force)
    {
        var fits = new List<Element>();
        var used = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            var gap = fits.Count > 0 ? Gap : 0;
            var (part, rest) = Items[i].Split(width, space - used - gap, force && fits.Count == 0);
            if (part is not null)
            {
                fits.Add(part);
                used += gap + part.Height(width);
            }
            if (rest is not null)
                return (fits.Count > 0 ? new Column { Items = fits, Gap = Gap } : null,
                    new Column { Items = [rest, .. Items.Skip(i + 1)], Gap = Gap });
        }
        return (this, null);
    }
}

/// <summary>Items side by side, constant or relative in width, each drawn at the full row height. Never split.</summary>
internal sealed class Row : Element
{
    private readonly List<Box> items = [];
    private readonly List<(float, float)> sizes = [];

    public Box Add(float constant, float relative)
    {
        var item = new Box();
        items.Add(item);
        sizes.Add((constant, relative));
        return item;
    }

    public override float Height(float width)
    {
        var widths = Widths(sizes, width);
        return items.Select((item, i) => item.Height(widths[i])).DefaultIfEmpty().Max();
    }

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        var widths = Widths(sizes, width);
        for (var i = 0; i < items.Count; i++)
        {
            items[i].Draw(canvas, x, y, widths[i], height);
            x += widths[i];
        }
    }
}

/// <summary>Cells placed row by row in the defined columns, each drawn at the full row height. The header
/// rows repeat on each page; a body row moves whole to the next page when it does not fit.</summary>
internal sealed class Table : Element
{
    public readonly List<(float Constant, float Relative)> Columns = [];
    public List<Element> Header = [], Cells = [];

    private IEnumerable<Element[]> Rows(List<Element> cells) => cells.Chunk(Math.Max(1, Columns.Count));

    private static float RowHeight(Element[] row, float[] widths) => row.Select((cell, i) => cell.Height(widths[i])).Max();

    public override float Height(float width)
    {
        var widths = Widths(Columns, width);
        return Rows(Header).Concat(Rows(Cells)).Sum(row => RowHeight(row, widths));
    }

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        var widths = Widths(Columns, width);
        foreach (var row in Rows(Header).Concat(Rows(Cells)))
        {
            var h = RowHeight(row, widths);
            var cx = x;
            for (var i = 0; i < row.Length; i++)
            {
                row[i].Draw(canvas, cx, y, widths[i], h);
                cx += widths[i];
            }
            y += h;
        }
    }

    public override (Element? Fits, Element? Next) Split(float width, float space, bool force)
    {
        var widths = Widths(Columns, width);
        var used = Rows(Header).Sum(row => RowHeight(row, widths));
        var rows = Rows(Cells).ToList();
        var count = 0;
        while (count < rows.Count && (used + RowHeight(rows[count], widths) <= space + Eps || force && count == 0))
            used += RowHeight(rows[count++], widths);
        if (count == rows.Count) return (this, null);
        if (count == 0) return (null, this);
        var cut = rows.Take(count).Sum(row => row.Length);
        return (Part(Cells.Take(cut)), Part(Cells.Skip(cut)));
    }

    private Table Part(IEnumerable<Element> cells)
    {
        var table = (Table)MemberwiseClone();
        table.Cells = cells.ToList();
        return table;
    }
}

/// <summary>An image from a file, the width of its box, or with FitArea whole inside the box.</summary>
internal sealed class Picture(ImageDescriptor descriptor) : Element
{
    public ImageDescriptor Descriptor => descriptor;
    private SKImage? image;
    private bool loaded;

    private SKImage? Image
    {
        get
        {
            if (!loaded) (image, loaded) = (SKImage.FromEncodedData(descriptor.Path), true);
            return image;
        }
    }

    public override float Height(float width) => Image is { } i ? width * i.Height / i.Width : 0;

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        if (Image is not { } i) return;
        var scale = descriptor.Fit ? Math.Min(width / i.Width, height / i.Height) : width / i.Width;
        canvas.DrawImage(i, SKRect.Create(x, y, i.Width * scale, i.Height * scale), new SKSamplingOptions(SKFilterMode.Linear));
    }
}

internal sealed class Line(float size) : Element
{
    public LineDescriptor Descriptor { get; } = new();

    public override float Height(float width) => size;

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
        => Fill(canvas, SKRect.Create(x, y, width, size), Descriptor.Color);
}

/// <summary>Writes the pages: first breaks each page set's content into pages (so the total is known), then
/// draws header, content and footer of every page.</summary>
internal static class PdfWriter
{
    [ThreadStatic] public static TextStyle? DefaultStyle;
    [ThreadStatic] public static int PageNumber, TotalPages;

    public static void Write(IEnumerable<PageDescriptor> pageSets, string path)
    {
        var pages = new List<(PageDescriptor Set, Element? Content)>();
        foreach (var set in pageSets)
        {
            DefaultStyle = set.Style;
            var (width, height) = ContentArea(set);
            Element? rest = set.ContentBox;
            while (rest is not null)
            {
                var (fits, next) = rest.Split(width, height, true);
                pages.Add((set, fits));
                rest = next;
            }
        }

        using var document = SKDocument.CreatePdf(path);
        TotalPages = pages.Count;
        for (var i = 0; i < pages.Count; i++)
        {
            var (set, content) = pages[i];
            (DefaultStyle, PageNumber) = (set.Style, i + 1);
            var (width, height) = ContentArea(set);
            var m = set.MarginSize;
            var header = set.HeaderBox.Height(width);
            var canvas = document.BeginPage(set.PaperSize.Width, set.PaperSize.Height);
            set.HeaderBox.Draw(canvas, m, m, width, header);
            canvas.Save();
            canvas.ClipRect(SKRect.Create(m, m + header, width, height));
            content?.Draw(canvas, m, m + header, width, height);
            canvas.Restore();
            set.FooterBox.Draw(canvas, m, m + header + height, width, set.FooterBox.Height(width));
            document.EndPage();
        }
        document.Close();
    }

    private static (float Width, float Height) ContentArea(PageDescriptor set)
    {
        var width = set.PaperSize.Width - 2 * set.MarginSize;
        return (width, set.PaperSize.Height - 2 * set.MarginSize - set.HeaderBox.Height(width) - set.FooterBox.Height(width));
    }
}
