/*
 * Writes the collection as CSV to a target path, asynchronously and with cancellation.
 */
namespace PostcardDesk.Core.Export;

public interface IExportService
{
    Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default);
}
