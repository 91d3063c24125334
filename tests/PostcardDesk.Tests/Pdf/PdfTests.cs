/*
 * Renders the PDF generator's three documents into a temporary folder and reads them back with
 * PdfPig to check text, images and layout: the collection card record, the catalogue type record
 * and the multi-page collection report. Each test instance gets its own folder. It serves as the
 * static ImagesRoot that relative image paths resolve against and as the output location. Dispose
 * clears the static and deletes the folder. Text is rebuilt into lines by grouping letters on
 * their rounded baseline, so a label and value on one row come out joined, e.g. "N°
 * d'inventaireCP-0042".
 */
using DeskSuite.Localization;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Pdf;
using SkiaSharp;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace PostcardDesk.Tests.Pdf;

/// <summary>The three documents as the program asks for them, read back with PdfPig (A4, 40 pt margins).</summary>
public sealed class PdfTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets a fresh folder, deleted
    /// recursively in Dispose.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("postcarddesk-pdf-").FullName;
    private readonly PostcardPdfGenerator generator = new();

    public PdfTests()
    {
        // The expected strings below are French, so the shared localizer is set before any
        // document is generated.
        Localizer.Current.SetLanguage("fr");
        // ImagesRoot is static and so applies to every generator; Dispose resets it to null.
        PostcardPdfGenerator.ImagesRoot = root;
    }

    public void Dispose()
    {
        PostcardPdfGenerator.ImagesRoot = null;
        Directory.Delete(root, true);
    }

    private string Target => Path.Combine(root, "out.pdf");

    /// <summary>A plain portrait JPEG (1:2) in the images folder; returns its relative path.</summary>
    private string Picture(string name)
    {
        // 200×400 px gives the 1:2 portrait ratio. Fitted to the 200 pt image row, each picture is
        // 100 pt wide.
        using var bitmap = new SKBitmap(200, 400);
        bitmap.Erase(SKColors.SteelBlue);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80);
        // Only the file name goes into LocalPath; the generator finds the file through ImagesRoot.
        File.WriteAllBytes(Path.Combine(root, name), data.ToArray());
        return name;
    }

    private static PostcardType Type(string title) => new()
    {
        Title = title, DateDisplay = "vers 1905",
        Publisher = new Publisher { Name = "Neurdein" }, Place = new Place { Name = "Paris" },
    };

    private static List<Page> Pages(PdfDocument pdf) => pdf.GetPages().ToList();

    /// <summary>The letters of a page, line by line from the top, as text.</summary>
    private static List<string> Lines(Page page) => page.Letters
        .GroupBy(l => Math.Round(l.StartBaseLine.Y))
        .OrderByDescending(g => g.Key)
        .Select(g => string.Concat(g.OrderBy(l => l.StartBaseLine.X).Select(l => l.Value)).Trim())
        .ToList();

    /// <summary>
    /// The card has its own user-owned scan and its type has a front image. The page must show
    /// exactly one picture, the card's scan.
    /// </summary>
    [Fact]
    public async Task CollectionCardRecord_ShowsTheCardWithItsOwnScanFirst()
    {
        var type = Type("Le Pont Neuf");
        type.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = Picture("type.jpg") });
        var card = new CollectionPostcard
        {
            PostcardType = type, InventoryNumber = "CP-0042", IsUsed = true, OverallGrade = PostcardGrade.VeryGood,
            PurchasePrice = 12.5m, PurchaseCurrency = "EUR", Notes = "Achetée à la brocante.",
        };
        card.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = Picture("scan.jpg"), IsUserOwned = true });

        await generator.GenerateCollectionPostcardAsync(card, Target);

        using var pdf = PdfDocument.Open(Target);
        var page = Assert.Single(Pages(pdf));
        var lines = Lines(page);
        // The first four lines, top down: brand, document kind, type title, then publisher, place
        // and date joined with em dashes.
        Assert.Equal(["POSTCARDDESK", "Fiche de collection", "Le Pont Neuf", "Neurdein — Paris — vers 1905"], lines.Take(4));
        Assert.Contains("N° d'inventaireCP-0042", lines);
        Assert.Contains("CirculéeOui", lines);
        Assert.Contains("ÉtatTrès bon", lines);
        // 12.5m is printed with a French decimal comma, followed by the currency code.
        Assert.Contains("Prix payé12,5 EUR", lines);
        Assert.Contains("Achetée à la brocante.", lines);
        // lines[^1] is the lowest baseline, which holds the footer.
        Assert.Equal("Exporté depuis PostcardDesk", lines[^1]);
        Assert.Single(page.GetImages());     // the user's scan only, not the type's visual
    }

    [Fact]
    public async Task TypeRecord_ShowsFrontAndBackSideBySideWithTheirCredits()
    {
        var type = Type("Quai des Orfèvres");
        type.DescriptionFr = "Vue animée du quai.";
        // The back is added before the front. The test checks only that two images stand side by
        // side, not which face is on the left.
        type.Images.Add(new PostcardImage { Face = PostcardFace.Back, LocalPath = Picture("back.jpg"), Source = "BnF", LicenseName = "CC0" });
        type.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = Picture("front.jpg"), Source = "BnF", LicenseName = "CC0" });

        await generator.GeneratePostcardTypeAsync(type, Target);

        using var pdf = PdfDocument.Open(Target);
        var page = Assert.Single(Pages(pdf));
        var lines = Lines(page);
        Assert.Equal("Fiche de référence", lines[1]);
        Assert.Contains("Quai des Orfèvres", lines);
        Assert.Contains("Vue animée du quai.", lines);
        // The credit line uses the localized PdfImages format, with source and licence joined by
        // an em dash.
        Assert.Contains(Localizer.Current.Format("PdfImages", "BnF — CC0"), lines);
        // Sorted by left edge, so images[1] is the right-hand picture.
        var images = page.GetImages().OrderBy(i => i.Bounds.Left).ToList();
        Assert.Equal(2, images.Count);
        Assert.All(images, i => Assert.Equal(200, i.Bounds.Height, 1));       // fitted into the 200 pt row
        Assert.True(images[1].Bounds.Left >= images[0].Bounds.Right + 12);    // after the 12 pt spacer
    }

    [Fact]
    public async Task CollectionReport_SpansPagesWithItsHeaderAndPageNumbersOnEach()
    {
        // Input is reversed, yet rows[0] must be CP-0001, so the report sorts by inventory number.
        // Card 1 alone is in CHF; the other 99 have no currency.
        var cards = Enumerable.Range(1, 100).Select(i => new CollectionPostcard
        {
            PostcardType = Type($"Vue {i:D3}"), InventoryNumber = $"CP-{i:D4}", IsUsed = i % 2 == 0,
            EstimatedValue = 5, EstimatedCurrency = i == 1 ? "CHF" : null, OverallGrade = PostcardGrade.Good,
        }).Reverse().ToList();

        await generator.GenerateCollectionReportAsync(cards, Target);

        using var pdf = PdfDocument.Open(Target);
        var pages = Pages(pdf);
        Assert.True(pages.Count >= 3);
        var first = Lines(pages[0]);
        // The four summary boxes print labels on one line and values on the next. The values are
        // 100 cards and 0 € acquisition cost, since no prices are set. Estimated value is 99 × 5 =
        // 495 € for the currency-less cards plus 5 CHF for card 1. Used cards are 50, the even i.
        Assert.Contains("Cartes en collectionCoût d'acquisitionValeur estiméeCirculées", first);
        Assert.Contains("100" + "0 €" + "495 € + 5" + "50", first);       // the four boxes' values: a sum per currency,
        Assert.Contains("CHF", first);                                    // the second wrapping in its box
        for (var i = 0; i < pages.Count; i++)
        {
            var lines = Lines(pages[i]);
            Assert.Equal("Rapport de collection", lines[1]);
            // Each page repeats the document kind and the table header. Its footer appends "page /
            // total" to the export line.
            Assert.Contains(lines, l => l.StartsWith("N°TitreÉditeurLieuPériodeÉtatVal."));   // the header repeats
            Assert.Equal($"Exporté depuis PostcardDesk{i + 1} / {pages.Count}", lines[^1]);
            // The footer sits on the lowest baseline. Its right-most glyph edge must lie no more
            // than 2 pt left of the right margin, i.e. the 595.4 pt width minus 40 pt.
            var bottom = pages[i].Letters.Min(l => l.StartBaseLine.Y);
            var number = pages[i].Letters.Where(l => l.StartBaseLine.Y == bottom).Max(l => l.GlyphRectangle.Right);
            Assert.InRange(number, 595.4 - 40 - 2, 595.4 - 40);                   // right-aligned in the margin
        }
        // All 100 rows must appear across the pages, none lost or doubled at a page break.
        var rows = pages.SelectMany(Lines).Where(l => l.StartsWith("CP-")).ToList();
        Assert.Equal(100, rows.Count);
        Assert.Equal("CP-0001Vue 001NeurdeinParisvers 1905Bon5 CHF", rows[0]);
        // The estimated-value note is matched on the last page by its first 12 characters as a
        // line prefix.
        Assert.Contains(Lines(pages[^1]), l => l.StartsWith(Localizer.Current["PdfEstimatedNote"][..12]));
    }

    [Fact]
    public async Task OverLongWordsBreakInsideTheLineAndLongNotesContinueOnTheNextPage()
    {
        // 200 letters with no space, far wider than the 515.4 pt between margins, so the word has
        // to break inside itself.
        var word = string.Concat(Enumerable.Repeat("WXZQ", 50));
        // No type and marked unidentified. The 70 note lines overflow the first page.
        var card = new CollectionPostcard
        {
            InventoryNumber = "CP-0001", IsUnidentified = true,
            Notes = word + "\n" + string.Join("\n", Enumerable.Range(1, 70).Select(i => $"ligne {i}")),
        };

        await generator.GenerateCollectionPostcardAsync(card, Target);

        using var pdf = PdfDocument.Open(Target);
        var pages = Pages(pdf);
        Assert.Equal(2, pages.Count);
        var broken = pages[0].Letters.Where(l => "WXZQ".Contains(l.Value)).ToList();
        Assert.Equal(200, broken.Count);
        // More than one baseline shows the word wrapped. Every glyph must still end inside the
        // margins.
        Assert.True(broken.Select(l => Math.Round(l.StartBaseLine.Y)).Distinct().Count() > 1);
        Assert.All(broken, l => Assert.InRange(l.GlyphRectangle.Right, 40, 595.4 - 40));
        var all = pages.SelectMany(Lines).ToList();
        // All 70 note lines appear exactly once and in order across both pages.
        Assert.Equal(Enumerable.Range(1, 70).Select(i => $"ligne {i}"), all.Where(l => l.StartsWith("ligne ")));
        Assert.All(pages, p => Assert.Equal("Exporté depuis PostcardDesk", Lines(p)[^1]));
        // Where a title would stand, an unidentified card shows the CardToIdentify text as its
        // third line.
        Assert.Equal(Localizer.Current["CardToIdentify"], Lines(pages[0])[2]);
    }

    [Fact]
    public async Task ReportRowsThatDoNotFitMoveWholeToTheNextPage()
    {
        // Each title carries eight "panoramique" and ends with FIN, so every row wraps over
        // several lines and could straddle a page break.
        var cards = Enumerable.Range(1, 40).Select(i => new CollectionPostcard
        {
            PostcardType = Type($"Vue {i:D2} " + string.Join(" ", Enumerable.Repeat("panoramique", 8)) + " FIN"),
            InventoryNumber = $"CP-{i:D4}",
        }).ToList();

        await generator.GenerateCollectionReportAsync(cards, Target);

        using var pdf = PdfDocument.Open(Target);
        var pages = Pages(pdf);
        Assert.True(pages.Count >= 2);
        foreach (var page in pages)
        {
            var text = string.Concat(Lines(page));
            // On each page the counts of "Vue ", "FIN" and "CP-" must match, meaning no row is
            // split between pages.
            var starts = text.Split("Vue ").Length - 1;
            Assert.Equal(starts, text.Split("FIN").Length - 1);                   // every title begun here ends here
            Assert.Equal(starts, text.Split("CP-").Length - 1);
        }
        // All 40 rows are present across the pages.
        Assert.Equal(40, pages.Sum(p => string.Concat(Lines(p)).Split("CP-").Length - 1));
    }
}
