/*
 * Builds three kinds of A4 PDF with QuestPDF: a record for one owned card, a record for a
 * catalogue card type, and a multi-page inventory report for a list of owned cards. Each public
 * method prepares its data first, such as the title, the subtitle, the image paths chosen by
 * FrontBack and the currency totals. It then declares the whole document in one Document.Create
 * call and writes it to the target path with GeneratePdf. Labels come through T and numbers
 * through Culture, both read from Localizer.Current at generation time. Small static helpers draw
 * the shared pieces: image rows, label/value lines, table cells and KPI boxes.
 */
using System.Globalization;
using DeskSuite.Localization;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PostcardDesk.Pdf;

/// <summary>Generates PDF documents with QuestPDF. The chosen front and back images are embedded.</summary>
public class PostcardPdfGenerator : IPostcardPdfGenerator
{
    static PostcardPdfGenerator()
    {
        // Runs once, before the class is first used, so the QuestPDF license is set before any
        // document is generated.
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>Language used for dates and amounts in the documents.</summary>
    private static CultureInfo Culture => Localizer.Current.Culture;

    /// <summary>Translated string of the user's language.</summary>
    private static string T(string key) => Localizer.Current[key];

    /// <summary>Folder the image paths are relative to; <see langword="null"/> = absolute paths.</summary>
    public static string? ImagesRoot { get; set; }

    /// <summary>Combines a (possibly relative) image path with <see cref="ImagesRoot"/>.</summary>
    private static string? ResolvePath(string? p)
        => string.IsNullOrWhiteSpace(p) ? null
            : Path.IsPathRooted(p) ? p
            : ImagesRoot is null ? p : Path.Combine(ImagesRoot, p);

    /// <summary>
    /// True only when the path is not blank and the resolved file is actually on disk, so missing
    /// scans are skipped rather than handed to the image renderer.
    /// </summary>
    private static bool ResolvedExists(string? p)
    {
        var r = ResolvePath(p);
        return r is not null && File.Exists(r);
    }

    /// <summary>Chooses the front (Front) and back (Back) images among the available files, by designation.
    /// Falls back on the first available image if the designations are absent.</summary>
    private static List<string> FrontBack(IEnumerable<PostcardImage> images)
    {
        // Holds at most two entries, front then back, or a single fallback image; an empty list
        // means no usable file was found.
        var paths = new List<string>();
        var front = images.FirstOrDefault(i => i.Face == PostcardFace.Front && ResolvedExists(i.LocalPath));
        var back = images.FirstOrDefault(i => i.Face == PostcardFace.Back && ResolvedExists(i.LocalPath));
        if (front is not null) paths.Add(ResolvePath(front.LocalPath)!);            // front first
        if (back is not null) paths.Add(ResolvePath(back.LocalPath)!);             // then the back

        // Fallback example: if the only existing files are tagged with neither face, the first one
        // that exists becomes the single image.
        if (paths.Count == 0)
        {
            // Only reached when no Front or Back image exists on disk, so an existing Front alone
            // still yields one path and skips this search.
            var any = images.FirstOrDefault(i => ResolvedExists(i.LocalPath));
            if (any is not null) paths.Add(ResolvePath(any.LocalPath)!);
        }
        return paths;
    }

    /// <summary>Lays out images in a row, each with a fixed height, so that they align exactly.</summary>
    private static void ImageRow(ColumnDescriptor col, IReadOnlyList<string> paths, float height)
    {
        // With no paths, no row item is added at all, so the column's spacing does not leave an
        // empty gap.
        if (paths.Count == 0) return;
        col.Item().Row(row =>
        {
            for (var i = 0; i < paths.Count; i++)
            {
                // A 12-point spacer goes before every image but the first, so two images give
                // image, spacer, image; the relative items share the remaining width equally.
                if (i > 0) row.ConstantItem(12);
                // FitArea scales each picture inside its fixed-height box while keeping its aspect
                // ratio, so front and back line up even when their proportions differ.
                row.RelativeItem().Height(height).Image(paths[i]).FitArea();
            }
        });
    }

    /// <summary>
    /// Writes the file synchronously inside this call and then returns an already completed task,
    /// so any rendering or I/O exception is thrown directly to the caller.
    /// </summary>
    public Task GenerateCollectionPostcardAsync(CollectionPostcard postcard, string targetPath, CancellationToken ct = default)
    {
        var t = postcard.PostcardType;
        // With no linked type, the title depends on the card's state: the to-identify label for
        // unidentified cards, otherwise a generic copy label.
        var title = t?.Title ?? (postcard.IsUnidentified ? T("CardToIdentify") : T("PdfCopy"));
        // Keeps only the non-blank parts, so a missing date gives "Publisher — Place"; if every
        // part is blank the result is an empty string and no subtitle line is drawn.
        var subtitle = string.Join(" — ", new[] { t?.Publisher?.Name, t?.Place?.Name, t?.DateDisplay }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        // Prefer the user's own scans; otherwise, the official visuals.
        var imagePaths = FrontBack(postcard.Images.Where(i => i.IsUserOwned));
        // Catalogue images are used only when none of the user's own images exists on disk, not
        // merely when the user has none listed.
        if (imagePaths.Count == 0 && t is not null) imagePaths = FrontBack(t.Images);

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("POSTCARDDESK").FontSize(13).Bold().FontColor(Accent).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionRecord")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Accent);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);

                    // Images at the top of the record.
                    ImageRow(col, imagePaths, 180);

                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle))
                            c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    col.Item().Column(c =>
                    {
                        c.Spacing(4);
                        // Info skips blank values, so the record lists only the fields this card
                        // actually has.
                        Info(c, T("FieldInventory"), postcard.InventoryNumber);
                        Info(c, T("FieldTitle"), t?.Title);
                        Info(c, T("FieldPrintedCaption"), t?.PrintedCaption);
                        Info(c, T("FieldPublisher"), t?.Publisher?.Name);
                        Info(c, T("FieldPlace"), t?.Place?.Name);
                        Info(c, T("FieldSeries"), t?.Series?.Name);
                        // The publisher reference wins when present; the series number is shown
                        // only when the reference is null.
                        Info(c, T("PdfNumber"), t?.PublisherReference ?? t?.SeriesNumber);
                        Info(c, T("FieldPeriod"), t?.DateDisplay);
                        Info(c, T("FieldBack"), t is null ? null : CatalogTerms.BackType(t.BackType));
                        Info(c, T("FieldUsed"), postcard.IsUsed ? T("CommonYes") : T("CommonNo"));
                        // The free-text postmark is preferred over the postmark date text.
                        Info(c, T("FieldPostmark"), postcard.PostmarkText ?? postcard.PostmarkDateText);
                        // An unknown grade still produces a row, because GradeLabel returns a dash
                        // and Info only skips blank text.
                        Info(c, T("FieldCondition"), GradeLabel(postcard.OverallGrade));
                        // Unlike the report, the amount here keeps its full decimal precision, and
                        // the currency code is printed as stored, with no mapping to the euro
                        // sign.
                        Info(c, T("FieldPricePaid"), postcard.PurchasePrice is { } p ? $"{p.ToString(Culture)} {postcard.PurchaseCurrency}" : null);
                        Info(c, T("EditEstimatedValue"), postcard.EstimatedValue is { } v ? $"{v.ToString(Culture)} {postcard.EstimatedCurrency}" : null);
                    });

                    // Correspondence and notes sections appear only when they contain non-blank
                    // text.
                    if (!string.IsNullOrWhiteSpace(postcard.MessageTranscription))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("FieldCorrespondence")).FontSize(13).Bold().FontColor(Accent);
                            c.Item().Text(postcard.MessageTranscription);
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(postcard.Notes))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("FieldNotes")).FontSize(13).Bold().FontColor(Accent);
                            c.Item().Text(postcard.Notes);
                        });
                    }
                });

                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    public Task GeneratePostcardTypeAsync(PostcardType t, string targetPath, CancellationToken ct = default)
    {
        // A blank title falls back to a generic postcard label, whereas the collection record
        // falls back only when the type itself is missing.
        var title = string.IsNullOrWhiteSpace(t.Title) ? T("CardPostcardDefault") : t.Title;
        var subtitle = string.Join(" — ", new[] { t.Publisher?.Name, t.Place?.Name, t.DateDisplay }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        // Uses the type's own images only; there are no user scans for a catalogue type.
        var images = FrontBack(t.Images);

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("POSTCARDDESK").FontSize(13).Bold().FontColor(Accent).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfReferenceRecord")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Accent);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);

                    ImageRow(col, images, 200);

                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle))
                            c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    col.Item().Column(c =>
                    {
                        c.Spacing(4);
                        Info(c, T("FieldPrintedCaption"), t.PrintedCaption);
                        Info(c, T("FieldPublisher"), t.Publisher?.Name);
                        Info(c, T("FieldPlace"), t.Place?.Name);
                        Info(c, T("FieldPeriod"), t.DateDisplay);
                        Info(c, T("FieldBack"), CatalogTerms.BackType(t.BackType));
                        Info(c, T("FieldFormat"), t.FormatName);
                        Info(c, T("FieldReference"), t.PublisherReference);
                    });

                    if (!string.IsNullOrWhiteSpace(t.DescriptionLocalized))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("FieldDescription")).FontSize(13).Bold().FontColor(Accent);
                            c.Item().Text(t.DescriptionLocalized);
                        });
                    }

                    // Displayed-image credits.
                    var credits = images.Count > 0
                        ? t.Images.Where(i => !string.IsNullOrWhiteSpace(i.LicenseName))
                            .Select(i => $"{i.Source} — {i.LicenseName}").Distinct().ToList()
                        : new List<string>();
                    // Credits are gathered from every licensed image of the type, not only the one
                    // or two displayed, but only when at least one image was drawn. Identical
                    // "source — license" pairs appear once, and the pairs are joined with " ; ".
                    if (credits.Count > 0)
                    {
                        col.Item().Text(Localizer.Current.Format("PdfImages", string.Join(" ; ", credits)))
                            .FontSize(8).FontColor(Muted);
                    }
                });

                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    public Task GenerateCollectionReportAsync(IReadOnlyList<CollectionPostcard> postcards, string targetPath, CancellationToken ct = default)
    {
        // Cards with no type sort under "~" in place of a title; ties are broken by inventory
        // number, with null treated as empty.
        var ordered = postcards.OrderBy(c => c.PostcardType?.Title ?? "~", StringComparer.CurrentCulture)
            .ThenBy(c => c.InventoryNumber ?? "", StringComparer.CurrentCulture).ToList();
        // Totals use the unsorted input; sums do not depend on order.
        var totalPurchase = Totals(postcards, c => c.PurchasePrice, c => c.PurchaseCurrency);
        var totalEstimated = Totals(postcards, c => c.EstimatedValue, c => c.EstimatedCurrency);

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("POSTCARDDESK").FontSize(13).Bold().FontColor(Accent).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionReport")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Accent);
                });

                page.Content().PaddingVertical(14).Column(col =>
                {
                    col.Spacing(14);
                    col.Item().Row(row =>
                    {
                        // N0 formats the count with the culture's group separator and no decimals,
                        // for example 1234 as "1,234" in en-US.
                        Metric(row, T("PdfCardsInCollection"), postcards.Count.ToString("N0", Culture));
                        Metric(row, T("PdfAcquisitionCost"), totalPurchase);
                        Metric(row, T("StatsEstimated"), totalEstimated);
                        Metric(row, T("PdfPosted"), postcards.Count(c => c.IsUsed).ToString("N0", Culture));
                    });

                    col.Item().PaddingTop(4).Text(T("PdfInventory")).FontSize(13).Bold().FontColor(Accent);
                    // QuestPDF repeats a table header on each page the table spans, so the column
                    // titles reappear after page breaks.
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(58);   // N°
                            c.RelativeColumn(3);    // Titre
                            c.RelativeColumn(2);    // Éditeur
                            c.RelativeColumn(2);    // Lieu
                            c.RelativeColumn(2);    // Période
                            c.ConstantColumn(48);   // État
                            c.ConstantColumn(62);   // Valeur
                        });

                        table.Header(h =>
                        {
                            HeaderCell(h.Cell(), T("PdfNumber")); // N°
                            HeaderCell(h.Cell(), T("FieldTitle"));
                            HeaderCell(h.Cell(), T("FieldPublisher"));
                            HeaderCell(h.Cell(), T("PdfPlace"));
                            HeaderCell(h.Cell(), T("FieldPeriod"));
                            HeaderCell(h.Cell(), T("FieldCondition"));
                            HeaderCell(h.Cell(), T("PdfEstValue"));
                        });

                        // Rows alternate backgrounds starting with white: the first card is white,
                        // the second light blue, and so on.
                        var zebra = false;
                        foreach (var p in ordered)
                        {
                            var t = p.PostcardType;
                            var bg = zebra ? "#F2F5FA" : "#FFFFFF";
                            zebra = !zebra;
                            BodyCell(table, bg, p.InventoryNumber);
                            BodyCell(table, bg, t?.Title);
                            BodyCell(table, bg, t?.Publisher?.Name);
                            BodyCell(table, bg, t?.Place?.Name);
                            BodyCell(table, bg, t?.DateDisplay);
                            BodyCell(table, bg, GradeLabel(p.OverallGrade));
                            // Report values go through Money, so they are rounded to whole units
                            // and a null or EUR currency shows the euro sign.
                            BodyCell(table, bg, p.EstimatedValue is { } v ? Money(v, p.EstimatedCurrency) : null);
                        }
                    });
                    col.Item().PaddingTop(2).Text(T("PdfEstimatedNote")).FontSize(8).Italic().FontColor(Muted);
                });

                page.Footer().Row(row =>
                {
                    row.RelativeItem().Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                    // Page numbering reads, for example, "2 / 5"; QuestPDF fills in both numbers
                    // at render time.
                    row.ConstantItem(120).AlignRight().Text(txt =>
                    {
                        txt.CurrentPageNumber().FontSize(8).FontColor(Muted);
                        txt.Span(" / ").FontSize(8).FontColor(Muted);
                        txt.TotalPages().FontSize(8).FontColor(Muted);
                    });
                });
            });
        }).GeneratePdf(targetPath);

        return Task.CompletedTask;
    }

    /// <summary>An amount in its currency; no currency, as with "EUR", shows the euro sign.</summary>
    private static string Money(decimal v, string? currency = null) =>
        $"{v.ToString("N0", Culture)} {(currency is null or "EUR" ? "€" : currency)}";

    /// <summary>One sum per currency, never added across currencies: "12 € + 5 USD"; "0 €" when no card has an amount.</summary>
    private static string Totals(IEnumerable<CollectionPostcard> cards, Func<CollectionPostcard, decimal?> amount, Func<CollectionPostcard, string?> currency)
    {
        // Cards without an amount are ignored, and a null currency is grouped as "EUR". Example:
        // 10 EUR, 2 with no currency and 5 USD give groups EUR=12 and USD=5, rendered "12 € + 5
        // USD". LINQ grouping keeps the order in which each currency first appears.
        var sums = cards.Where(c => amount(c) is not null).GroupBy(c => currency(c) ?? "EUR")
            .Select(g => Money(g.Sum(c => amount(c)!.Value), g.Key)).ToList();
        // With no amounts at all, the result is "0 €" rather than an empty string.
        return sums.Count == 0 ? Money(0) : string.Join(" + ", sums);
    }

    /// <summary>Small, self-contained KPI box (label + value) for the report header band.</summary>
    private static void Metric(RowDescriptor row, string label, string value)
    {
        // Each box takes an equal share of the row width.
        row.RelativeItem().Border(1).BorderColor("#D7E0EE").Padding(8).Column(c =>
        {
            c.Item().Text(label).FontSize(8).FontColor(Muted);
            c.Item().Text(value).FontSize(14).Bold();
        });
        // A 10-point gap follows every box, including the last one, so the boxes stop slightly
        // short of the right edge.
        row.ConstantItem(10);
    }

    /// <summary>
    /// Header cells use white bold text on the navy background.
    /// </summary>
    private static void HeaderCell(IContainer container, string text)
        => container.Background(Navy).Padding(5).Text(text).FontSize(8).Bold().FontColor("#FFFFFF");

    /// <summary>
    /// Blank values are shown as a dash, so every row fills all seven columns and cells stay
    /// aligned with their column definitions.
    /// </summary>
    private static void BodyCell(TableDescriptor table, string bg, string? value)
        => table.Cell().Background(bg).PaddingVertical(4).PaddingHorizontal(5)
            .Text(string.IsNullOrWhiteSpace(value) ? "—" : value!).FontSize(8);

    private static void Info(ColumnDescriptor col, string label, string? value)
    {
        // Blank or whitespace values add nothing, not even the label.
        if (string.IsNullOrWhiteSpace(value)) return;
        col.Item().Row(row =>
        {
            // A fixed 170-point label column keeps all values starting at the same horizontal
            // position.
            row.ConstantItem(170).Text(label).FontColor(Muted);
            row.RelativeItem().Text(value);
        });
    }

    /// <summary>
    /// Unknown maps to the same dash used for empty cells; every other grade is labelled by
    /// CatalogTerms.
    /// </summary>
    private static string GradeLabel(PostcardGrade g) => g == PostcardGrade.Unknown ? "—" : CatalogTerms.Grade(g);

    /// <summary>
    /// These colours are shared by all three document layouts: Navy for body text and table
    /// headers, Accent for the brand and section titles, Muted for secondary text and rules.
    /// </summary>
    private const string Navy = "#1B2A4A";
    private const string Accent = "#2C7FDC";
    private const string Muted = "#6B7688";
}
