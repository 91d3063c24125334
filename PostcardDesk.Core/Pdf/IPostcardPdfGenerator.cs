/*
 * Writes output to a target path in three ways: for one collection card, for one catalogue type,
 * or as a report covering a list of collection cards.
 */
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Pdf;

public interface IPostcardPdfGenerator
{
    Task GenerateCollectionPostcardAsync(CollectionPostcard postcard, string targetPath, CancellationToken ct = default);
    Task GeneratePostcardTypeAsync(PostcardType type, string targetPath, CancellationToken ct = default);
    Task GenerateCollectionReportAsync(IReadOnlyList<CollectionPostcard> postcards, string targetPath, CancellationToken ct = default);
}
