// Stands in for QuestPDF (not served by the package registry): the types of QuestPDF.Infrastructure.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Professional,
}

/// <summary>A slot that takes one element: a page part, a column item, a row item, a table cell, a decoration.</summary>
public interface IContainer { }

public interface IDocumentContainer { }

/// <summary>Text style; unset values come from the page's default style, then 12 pt black upright regular.</summary>
public sealed class TextStyle
{
    internal float? Size;
    internal string? Color;
    internal bool? Bold, Italic;
    internal float? Spacing;

    internal TextStyle() { }

    public TextStyle FontSize(float value) => With(s => s.Size = value);

    public TextStyle FontColor(string color) => With(s => s.Color = color);

    private TextStyle With(Action<TextStyle> change)
    {
        var style = (TextStyle)MemberwiseClone();
        change(style);
        return style;
    }

    /// <summary>This style with its unset values taken from <paramref name="fallback"/>.</summary>
    internal TextStyle Over(TextStyle fallback) => new()
    {
        Size = Size ?? fallback.Size ?? 12, Color = Color ?? fallback.Color ?? "#000000",
        Bold = Bold ?? fallback.Bold ?? false, Italic = Italic ?? fallback.Italic ?? false,
        Spacing = Spacing ?? fallback.Spacing ?? 0,
    };
}
