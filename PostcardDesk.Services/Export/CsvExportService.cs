/*
 * Writes every postcard from the collection service to a UTF-8 CSV file: a header row, then one
 * row per postcard, built from the postcard and its optional type, publisher, place and series.
 * Text goes through Csv, decimals through Num, and dates use yyyy-MM-dd.
 */
using System.Text;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Export;

namespace PostcardDesk.Services.Export;

public class CsvExportService : IExportService
{
    private readonly ICollectionService _collection;

    public CsvExportService(ICollectionService collection) => _collection = collection;

    public async Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default)
    {
        var postcards = await _collection.GetAllAsync(ct);
        var sb        = new StringBuilder();

        // En-tête
        sb.AppendLine(string.Join(",",
            "Inventaire", "Titre", "Legende", "Editeur", "Lieu", "Serie", "Numero",
            "Periode", "Dos", "Circulee", "DateObliteration",
            "Etat", "PrixPaye", "Devise", "DateAchat", "ValeurEstimee",
            "Vendeur", "Favori", "Notes"));

        foreach (var cp in postcards)
        {
            // When the type is null, every field read from it becomes null and is exported as an
            // empty field.
            var pt = cp.PostcardType;
            // Values must stay in header order; Numero falls back from publisher reference to
            // series number.
            sb.AppendLine(string.Join(",",
                Csv(cp.InventoryNumber),
                Csv(pt?.Title),
                Csv(pt?.PrintedCaption),
                Csv(pt?.Publisher?.Name),
                Csv(pt?.Place?.Name),
                Csv(pt?.Series?.Name),
                Csv(pt?.PublisherReference ?? pt?.SeriesNumber),
                Csv(pt?.DateDisplay ?? pt?.Era.ToString()),
                Csv(pt?.BackType.ToString()),
                cp.IsUsed ? "oui" : "non",
                cp.PostmarkDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? Csv(cp.PostmarkDateText),
                Csv(cp.OverallGrade.ToString()),
                Num(cp.PurchasePrice),
                Csv(cp.PurchaseCurrency),
                cp.PurchaseDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? "",
                Num(cp.EstimatedValue),
                Csv(cp.Seller),
                cp.IsFavorite ? "oui" : "non",
                Csv(cp.Notes)));
        }

        // The encoding writes a byte order mark before the text.
        await File.WriteAllTextAsync(targetPath, sb.ToString(), new UTF8Encoding(true), ct);
    }

    // ── Helpers CSV ───────────────────────────────────────────────────────────

    private static string Csv(string? value)
    {
        // Null and empty both give an empty unquoted field.
        if (string.IsNullOrEmpty(value)) return "";
        // Doubling quotes lets commas and line breaks stay in one field, e.g. Le "Pont" becomes
        // "Le ""Pont""".
        var escaped = value.Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }

    /// <summary>
    /// Invariant culture keeps a dot separator, e.g. 12.5, so no comma splits the field.
    /// </summary>
    private static string Num(decimal? v)
        => v?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
}
