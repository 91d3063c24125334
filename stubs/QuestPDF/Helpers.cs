// Stands in for QuestPDF (not served by the package registry): the page sizes of QuestPDF.Helpers.
namespace QuestPDF.Helpers;

/// <summary>Page size in points.</summary>
public sealed class PageSize
{
    internal PageSize(float width, float height) => (Width, Height) = (width, height);

    internal float Width { get; }
    internal float Height { get; }
}

public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.4f, 842f);
}
