/*
 * FilterScope tells catalogue from collection. Catalogue results come back in skip/take pages of
 * 200 by default and can be counted with the same PostcardFilter. Collection results are returned
 * as a single list with no paging.
 */
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Search;

public enum FilterScope
{
    Catalogue,
    Collection,
}

public interface IPostcardFilterService
{
    Task<IReadOnlyList<PostcardType>> FilterCatalogueAsync(PostcardFilter filter, int skip = 0, int take = 200, CancellationToken ct = default);
    Task<int> CountCatalogueAsync(PostcardFilter filter, CancellationToken ct = default);
    Task<IReadOnlyList<CollectionPostcard>> FilterCollectionAsync(PostcardFilter filter, CancellationToken ct = default);
}
