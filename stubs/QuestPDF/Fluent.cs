// Stands in for QuestPDF (not served by the package registry): the fluent API of QuestPDF.Fluent that
// PostcardPdfGenerator calls. Descriptors build the elements of Elements.cs and Text.cs.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = [];

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    public void GeneratePdf(string filePath) => PdfWriter.Write(Pages, filePath);
}

/// <summary>Pages that share size, margin, default text style, header, content and footer.</summary>
public sealed class PageDescriptor
{
    internal float MarginSize;
    internal PageSize PaperSize = PageSizes.A4;
    internal TextStyle Style = new();
    internal readonly Box HeaderBox = new(), ContentBox = new(), FooterBox = new();

    internal PageDescriptor() { }

    public void Margin(float value) => MarginSize = value;
    public void Size(PageSize size) => PaperSize = size;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);
    public IContainer Header() => HeaderBox;
    public IContainer Content() => ContentBox;
    public IContainer Footer() => FooterBox;
}

public sealed class ColumnDescriptor
{
    internal readonly Column Element = new();

    internal ColumnDescriptor() { }

    public void Spacing(float value) => Element.Gap = value;

    public IContainer Item()
    {
        var item = new Box();
        Element.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    internal readonly Row Element = new();

    internal RowDescriptor() { }

    public IContainer RelativeItem(float size = 1) => Element.Add(0, size);
    public IContainer ConstantItem(float size) => Element.Add(size, 0);
}

/// <summary>Cells placed left to right, row after row.</summary>
public class TableCellDescriptor
{
    private readonly List<Element> cells;

    internal TableCellDescriptor(List<Element> cells) => this.cells = cells;

    public IContainer Cell()
    {
        var cell = new Box();
        cells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor : TableCellDescriptor
{
    internal readonly Table Element;

    internal TableDescriptor(Table table) : base(table.Cells) => Element = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        => handler(new TableColumnsDefinitionDescriptor(Element.Columns));

    /// <summary>Cells repeated at the top of each page the table spans.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Element.Header));
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<(float Constant, float Relative)> columns;

    internal TableColumnsDefinitionDescriptor(List<(float, float)> columns) => this.columns = columns;

    public void ConstantColumn(float width) => columns.Add((width, 0));
    public void RelativeColumn(float size = 1) => columns.Add((0, size));
}

public sealed class TextDescriptor
{
    internal readonly TextBlock Element = new();

    internal TextDescriptor() { }

    public TextSpanDescriptor Span(string? text) => Element.Add(() => text ?? "");
    public TextSpanDescriptor CurrentPageNumber() => Element.Add(() => PdfWriter.PageNumber.ToString());
    public TextSpanDescriptor TotalPages() => Element.Add(() => PdfWriter.TotalPages.ToString());
}

public sealed class TextSpanDescriptor
{
    internal readonly Func<string> Content;
    internal readonly TextStyle Style = new();

    internal TextSpanDescriptor(Func<string> content) => Content = content;

    public TextSpanDescriptor FontSize(float value) { Style.Size = value; return this; }
    public TextSpanDescriptor FontColor(string color) { Style.Color = color; return this; }
    public TextSpanDescriptor Bold() { Style.Bold = true; return this; }
    public TextSpanDescriptor Italic() { Style.Italic = true; return this; }
    /// <summary>Extra space after each character, in ems.</summary>
    public TextSpanDescriptor LetterSpacing(float value) { Style.Spacing = value; return this; }
}

public sealed class ImageDescriptor
{
    internal readonly string Path;
    internal bool Fit;

    internal ImageDescriptor(string path) => Path = path;

    /// <summary>Scales the image to lie whole inside the area, keeping its proportions.</summary>
    public ImageDescriptor FitArea() { Fit = true; return this; }
}

public sealed class LineDescriptor
{
    internal string Color = "#000000";

    internal LineDescriptor() { }

    public void LineColor(string color) => Color = color;
}

public static class ContainerExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element
    {
        ((Box)container).Child = element;
        return element;
    }

    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)document).Pages.Add(page);
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Put(container, column.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Put(container, row.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor(new Table());
        handler(table);
        Put(container, table.Element);
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        Put(container, descriptor.Element);
        return descriptor.Span(text);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Put(container, descriptor.Element);
    }

    public static ImageDescriptor Image(this IContainer container, string filePath)
        => Put(container, new Picture(new ImageDescriptor(filePath))).Descriptor;

    public static LineDescriptor LineHorizontal(this IContainer container, float size)
        => Put(container, new Line(size)).Descriptor;

    public static IContainer Padding(this IContainer container, float value) => Put(container, new Padding(value, value, value, value));
    public static IContainer PaddingVertical(this IContainer container, float value) => Put(container, new Padding(0, value, 0, value));
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Put(container, new Padding(value, 0, value, 0));
    public static IContainer PaddingTop(this IContainer container, float value) => Put(container, new Padding(0, value, 0, 0));
    public static IContainer Height(this IContainer container, float value) => Put(container, new FixedHeight(value));
    public static IContainer Background(this IContainer container, string color) => Put(container, new Background(color));
    public static IContainer Border(this IContainer container, float size) => Put(container, new Border(size));
    public static IContainer AlignRight(this IContainer container) => Put(container, new AlignRight());

    /// <summary>
    /// Only a container returned by Border can take a color in this stub, and any other container
    /// throws InvalidCastException, whereas QuestPDF wraps it in a new border.
    /// </summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        ((Border)container).Color = color;
        return container;
    }
}
