// Stands in for QuestPDF (not served by the package registry): text layout. Spans of styled text are
// broken into lines at spaces and line feeds; a word longer than the line is broken between characters.
using System.Text.RegularExpressions;
using QuestPDF.Fluent;
using SkiaSharp;

namespace QuestPDF.Infrastructure;

internal sealed partial class TextBlock : Element
{
    private const string Family = "DejaVu Sans";
    private static readonly Dictionary<(bool, bool, float), SKFont> Fonts = [];

    private readonly List<TextSpanDescriptor> spans = [];
    /// <summary>The lines this block shows: all, or those of one page when it is split.</summary>
    private int from, to = int.MaxValue;

    private sealed record Piece(string Text, SKFont Font, TextStyle Style, float Width);

    private sealed class TextLine
    {
        public readonly List<Piece> Pieces = [];
        public float Width, Ascent, Height;
    }

    public TextSpanDescriptor Add(Func<string> content)
    {
        var span = new TextSpanDescriptor(content);
        spans.Add(span);
        return span;
    }

    [GeneratedRegex(@"\n|[^\S\n]+|\S+")]
    private static partial Regex Tokens();

    private static SKFont Font(TextStyle style)
    {
        lock (Fonts)
        {
            var key = (style.Bold!.Value, style.Italic!.Value, style.Size!.Value);
            if (!Fonts.TryGetValue(key, out var font))
            {
                // Only this one family is ever used, with the style's bold and italic as weight
                // and slant. QuestPDF takes the family from the text style instead.
                var typeface = SKTypeface.FromFamilyName(Family, key.Item1 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                    SKFontStyleWidth.Normal, key.Item2 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default;
                Fonts[key] = font = new SKFont(typeface, key.Item3) { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
            }
            return font;
        }
    }

    private static float Measure(string text, SKFont font, TextStyle style)
        => font.MeasureText(text) + style.Spacing!.Value * style.Size!.Value * text.EnumerateRunes().Count();

    private static void Grow(TextLine line, SKFont font)
    {
        line.Ascent = Math.Max(line.Ascent, -font.Metrics.Ascent);
        line.Height = Math.Max(line.Height, font.Spacing);
    }

    private static void Put(TextLine line, string text, SKFont font, TextStyle style, float width)
    {
        line.Pieces.Add(new Piece(text, font, style, width));
        line.Width += width;
    }

    /// <summary>Drops the spaces that end a line.</summary>
    private static void Trim(TextLine line)
    {
        while (line.Pieces.Count > 0 && string.IsNullOrWhiteSpace(line.Pieces[^1].Text))
        {
            line.Width -= line.Pieces[^1].Width;
            line.Pieces.RemoveAt(line.Pieces.Count - 1);
        }
    }

    private static TextLine NewLine(List<TextLine> lines, SKFont font)
    {
        Trim(lines[^1]);
        var line = new TextLine();
        Grow(line, font);
        lines.Add(line);
        return line;
    }

    private List<TextLine> Lines(float width)
    {
        var lines = new List<TextLine> { new() };
        foreach (var span in spans)
        {
            var style = span.Style.Over(PdfWriter.DefaultStyle ?? new TextStyle());
            var font = Font(style);
            var line = lines[^1];
            Grow(line, font);
            foreach (Match match in Tokens().Matches(span.Content()))
            {
                var token = match.Value;
                if (token == "\n")
                {
                    line = NewLine(lines, font);
                    continue;
                }
                var space = char.IsWhiteSpace(token[0]);
                if (space && line.Pieces.Count == 0) continue;      // no space at a line start
                var tokenWidth = Measure(token, font, style);
                while (!space && line.Width + tokenWidth > width + Eps)
                {
                    if (line.Pieces.Count == 0)
                    {
                        var count = FittingLength(token, font, style, width);
                        if (count == token.Length) break;      // one character wider than the line: placed anyway
                        Put(line, token[..count], font, style, Measure(token[..count], font, style));
                        token = token[count..];
                        tokenWidth = Measure(token, font, style);
                    }
                    line = NewLine(lines, font);
                }
                Put(line, token, font, style, tokenWidth);
            }
        }
        Trim(lines[^1]);
        return lines.GetRange(from, Math.Min(to, lines.Count) - from);
    }

    /// <summary>Length of the longest start of <paramref name="word"/> that fits; at least one character.</summary>
    private static int FittingLength(string word, SKFont font, TextStyle style, float width)
    {
        int Next(int i) => i + (char.IsHighSurrogate(word[i]) && i + 1 < word.Length ? 2 : 1);
        var count = Next(0);
        while (count < word.Length && Measure(word[..Next(count)], font, style) <= width + Eps) count = Next(count);
        return count;
    }

    public override float Height(float width) => Lines(width).Sum(l => l.Height);

    public override float Width(float width) => Lines(width).Select(l => l.Width).DefaultIfEmpty().Max() + Eps;

    public override void Draw(SKCanvas canvas, float x, float y, float width, float height)
    {
        foreach (var line in Lines(width))
        {
            var left = x;
            foreach (var piece in line.Pieces)
            {
                using var paint = new SKPaint { Color = SKColor.Parse(piece.Style.Color), IsAntialias = true };
                var spacing = piece.Style.Spacing!.Value * piece.Style.Size!.Value;
                if (spacing == 0)
                    canvas.DrawText(piece.Text, left, y + line.Ascent, piece.Font, paint);
                else
                {
                    var cx = left;
                    foreach (var rune in piece.Text.EnumerateRunes())
                    {
                        canvas.DrawText(rune.ToString(), cx, y + line.Ascent, piece.Font, paint);
                        cx += piece.Font.MeasureText(rune.ToString()) + spacing;
                    }
                }
                left += piece.Width;
            }
            y += line.Height;
        }
    }

    /// <summary>Splits between lines.</summary>
    public override (Element? Fits, Element? Next) Split(float width, float space, bool force)
    {
        var lines = Lines(width);
        var (count, used) = (0, 0f);
        while (count < lines.Count && used + lines[count].Height <= space + Eps) used += lines[count++].Height;
        if (count == 0 && force) count = 1;
        if (count >= lines.Count) return (this, null);
        if (count == 0) return (null, this);
        return (Part(from, from + count), Part(from + count, to));
    }

    private TextBlock Part(int first, int end)
    {
        var part = (TextBlock)MemberwiseClone();
        (part.from, part.to) = (first, end);
        return part;
    }
}
