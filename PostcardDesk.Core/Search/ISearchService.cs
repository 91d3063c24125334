using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Search;

public interface ISearchService
{
    /// <summary>
    /// limit and offset page through the results, 50 at a time by default.
    /// </summary>
    Task<IReadOnlyList<PostcardType>> SearchPostcardTypesAsync(string query, int limit = 50, int offset = 0, CancellationToken ct = default);
    // All-match search over the whole catalogue (no page cap) — the idle table uses it to
    // bucket and relevance-rank every hit.
    Task<IReadOnlyList<Guid>> SearchPostcardTypeIdsAsync(string query, int limit = 2000, CancellationToken ct = default);

    // One-shot housekeeping for "Related to" suggestions across all image types.
    Task RebuildRelatedIndexAsync(CancellationToken ct = default);
}
