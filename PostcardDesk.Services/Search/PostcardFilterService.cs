/*
 * Filters postcard data from two databases: catalogue postcard types from the catalogue context
 * and individual collection cards from the user context. A catalogue query starts from the
 * free-text search IDs, capped at 2000, when a search text is given. It is then narrowed by type
 * facets and by a place subtree that is expanded in memory. Collection filtering reuses that
 * catalogue query to get the matching type IDs, then adds per-card conditions. A true Empty flag
 * from the query builder means "definitely nothing", so callers return empty results without
 * touching the database.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;

namespace PostcardDesk.Services.Search;

/// <summary>
/// Anwendung der PostcardFilter auf die Datenbank. Bei freier Suche wird die rangierte
/// Trefferliste mit den Filtern geschnitten und ihre Reihenfolge beibehalten.
/// </summary>
public partial class PostcardFilterService : IPostcardFilterService
{
    private readonly CatalogDbContext _catalog;
    /// <summary>
    /// Collection cards live in this separate context, so catalogue type IDs are loaded into an
    /// in-memory set rather than joined in one query.
    /// </summary>
    private readonly UserDbContext _user;
    private readonly ISearchService _search;
    private readonly PostcardTypeResolver _resolver;

    public PostcardFilterService(CatalogDbContext catalog, UserDbContext user, ISearchService search, PostcardTypeResolver resolver)
    {
        _catalog = catalog;
        _user = user;
        _search = search;
        _resolver = resolver;
    }

    public async Task<int> CountCatalogueAsync(PostcardFilter filter, CancellationToken ct = default)
    {
        var (query, empty) = await BuildCatalogueQueryAsync(filter, ct);
        // An exhausted filter yields 0 without issuing a COUNT query.
        return empty ? 0 : await query.CountAsync(ct);
    }

    public async Task<IReadOnlyList<PostcardType>> FilterCatalogueAsync(PostcardFilter filter, int skip = 0, int take = 200,
        CancellationToken ct = default)
    {
        var (query, empty) = await BuildCatalogueQueryAsync(filter, ct);
        if (empty) return Array.Empty<PostcardType>();
        // The navigation includes are added only here, because counting does not need them.
        query = query.Include(t => t.Images).Include(t => t.Publisher).Include(t => t.Place);

        var searching = !string.IsNullOrWhiteSpace(filter.Query);
        // With a search text, all matches are loaded unpaged, because the rank order is only known
        // in memory. Without one, sorting and paging run in the database.
        var page = searching
            ? await query.ToListAsync(ct)
            : await query.OrderBy(t => t.Title).ThenBy(t => t.EstimatedYearFrom)
                         .Skip(skip).Take(take).ToListAsync(ct);

        if (searching)
        {
            // The ranking is requested again with the same text and limit, and a type's position
            // in this list becomes its sort key.
            var ranked = await _search.SearchPostcardTypeIdsAsync(filter.Query!, 2000, ct);
            var rank = new Dictionary<Guid, int>();
            // If an ID appears twice, its later index overwrites the earlier one.
            for (var i = 0; i < ranked.Count; i++) rank[ranked[i]] = i;
            // Types missing from the ranking sort last via int.MaxValue, and LINQ's stable OrderBy
            // keeps their database order. For example, ranked [B, A] turns a loaded [A, B] into
            // [B, A] before skip and take are applied.
            page = page.OrderBy(t => rank.TryGetValue(t.Id, out var r) ? r : int.MaxValue)
                       .Skip(skip).Take(take).ToList();
        }
        return page;
    }

    /// <summary>
    /// Freitext-Suche (Supersearch) + Typ-Facettenfilter. Das <c>bool</c> im Tupel
    /// kennzeichnet einen erschöpften Filter — dann ist das Ergebnis "definitiv nichts",
    /// nicht "ungefiltert".
    /// </summary>
    private async Task<(IQueryable<PostcardType> Query, bool Empty)> BuildCatalogueQueryAsync(PostcardFilter filter,
        CancellationToken ct)
    {
        IQueryable<PostcardType> query = _catalog.PostcardTypes.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(filter.Query))
        {
            var ids = await _search.SearchPostcardTypeIdsAsync(filter.Query!, 2000, ct);
            // No hits returns Empty = true so the caller does not fall back to the unfiltered
            // table.
            if (ids.Count == 0) return (query, true);
            var set = ids.ToHashSet();
            // The ID set is applied as a Contains condition, so only search hits survive the facet
            // filters.
            query = query.Where(t => set.Contains(t.Id));
        }

        // A null place set means no place criterion was given, so no place condition is added.
        var facets = ApplyTypeFilters(query, filter, await ResolvePlaceIdsAsync(filter, ct));
        return (facets, false);
    }

    /// <summary>Filtert die einzelnen Karten.</summary>
    public async Task<IReadOnlyList<CollectionPostcard>> FilterCollectionAsync(PostcardFilter filter, CancellationToken ct = default)
    {
        HashSet<Guid>? typeSet = null;
        // Kriterien, die einem Postkartentyp entsprechen, grenzen die Sammlung über die
        // zugehörigen Typen ein.
        if (HasCatalogueCriteria(filter))
        {
            // The copy of the filter with Scope forced to Catalogue is used only to select the
            // matching types.
            var (typeQuery, empty) = await BuildCatalogueQueryAsync(filter with { Scope = FilterScope.Catalogue }, ct);
            if (empty) return Array.Empty<CollectionPostcard>();
            var typeIds = await typeQuery.Select(t => t.Id).ToListAsync(ct);
            typeSet = typeIds.ToHashSet();
            // Matching types exist in the search but none pass the facets, so no card can match.
            if (typeSet.Count == 0) return Array.Empty<CollectionPostcard>();
        }

        IQueryable<CollectionPostcard> q = _user.CollectionPostcards.AsNoTracking().Include(c => c.Images);
        if (typeSet != null)
            q = q.Where(c => c.PostcardTypeId != null && typeSet.Contains(c.PostcardTypeId.Value));
        if (filter.IsUsed is { } used) q = q.Where(c => c.IsUsed == used);
        if (filter.IsWritten is { } written) q = q.Where(c => c.IsWritten == written);
        if (filter.HasStamp is { } stamp) q = q.Where(c => c.HasStamp == stamp);
        if (filter.Grade is { } grade) q = q.Where(c => c.OverallGrade == grade);
        // Either price bound excludes cards with no purchase price.
        if (filter.PriceMin is { } min) q = q.Where(c => c.PurchasePrice != null && c.PurchasePrice >= min);
        if (filter.PriceMax is { } max) q = q.Where(c => c.PurchasePrice != null && c.PurchasePrice <= max);
        if (filter.StorageLocationId is { } loc) q = q.Where(c => c.StorageLocationId == loc);
        if (filter.IsFavorite is { } fav) q = q.Where(c => c.IsFavorite == fav);
        if (filter.IsDuplicate is { } dup) q = q.Where(c => c.IsDuplicate == dup);
        if (filter.IsForSale is { } sale) q = q.Where(c => c.IsForSale == sale);
        if (filter.IsForTrade is { } trade) q = q.Where(c => c.IsForTrade == trade);
        if (filter.IsUnidentified is { } unid) q = q.Where(c => c.IsUnidentified == unid);

        // Cards are returned newest first, and all matches are loaded without paging.
        var list = await q.OrderByDescending(c => c.CreatedAt).ToListAsync(ct);
        // The resolver receives the already materialised list before it is returned.
        await _resolver.AttachAsync(list, ct);
        return list;
    }

    private static IQueryable<PostcardType> ApplyTypeFilters(IQueryable<PostcardType> q, PostcardFilter f, HashSet<Guid>? placeIds)
    {
        if (placeIds != null)
            q = q.Where(t => t.PlaceId != null && placeIds.Contains(t.PlaceId.Value));
        if (f.Era is { } era) q = q.Where(t => t.Era == era);
        if (f.ProductionType is { } prod) q = q.Where(t => t.ProductionType == prod);
        if (f.PublisherId is { } pub) q = q.Where(t => t.PublisherId == pub);
        if (f.SeriesId is { } ser) q = q.Where(t => t.SeriesId == ser);
        // One creator ID matches either the photographer or the illustrator.
        if (f.CreatorId is { } cr) q = q.Where(t => t.PhotographerId == cr || t.IllustratorId == cr);
        // A theme matches as the primary theme or through any theme link.
        if (f.ThemeId is { } th) q = q.Where(t => t.PrimaryThemeId == th || t.ThemeLinks.Any(l => l.ThemeId == th));
        if (f.PrintTechnique is { } tech) q = q.Where(t => t.PrintTechnique == tech);
        if (f.ColorMode is { } color) q = q.Where(t => t.ColorMode == color);
        if (f.Orientation is { } ori) q = q.Where(t => t.Orientation == ori);
        if (f.BackType is { } back) q = q.Where(t => t.BackType == back);
        if (!string.IsNullOrWhiteSpace(f.FormatName)) q = q.Where(t => t.FormatName == f.FormatName);
        // The type's latest year (To, else From) must reach YearFrom, and undated types pass. For
        // example, a type dated 1905–1910 passes YearFrom 1908 because 1910 ≥ 1908.
        if (f.YearFrom is { } yf) q = q.Where(t => (t.EstimatedYearTo ?? t.EstimatedYearFrom) == null || (t.EstimatedYearTo ?? t.EstimatedYearFrom) >= yf);
        // The type's earliest year (From, else To) must not exceed YearTo. For example, YearTo
        // 1900 excludes 1905–1910.
        if (f.YearTo is { } yt) q = q.Where(t => (t.EstimatedYearFrom ?? t.EstimatedYearTo) == null || (t.EstimatedYearFrom ?? t.EstimatedYearTo) <= yt);
        return q;
    }

    /// <summary>
    /// Liest örtliche Filter nach und expandiert den Teilbaum des gewählten Orts im Speicher.
    /// </summary>
    private async Task<HashSet<Guid>?> ResolvePlaceIdsAsync(PostcardFilter f, CancellationToken ct)
    {
        Guid rootId;
        // Only the most specific place field given is used as the root, and the coarser ones are
        // ignored.
        if (f.PlaceId is { } p) rootId = p;
        else if (f.MunicipalityId is { } m) rootId = m;
        else if (f.DepartmentId is { } d) rootId = d;
        else if (f.RegionId is { } r) rootId = r;
        else if (f.CountryId is { } c) rootId = c;
        else return null;

        // The whole place hierarchy (ID and parent only) is read once and walked in memory.
        var rows = await _catalog.Places.AsNoTracking().Select(p => new { p.Id, p.ParentId }).ToListAsync(ct);
        var children = rows.Where(x => x.ParentId != null).GroupBy(x => x.ParentId!.Value, x => x.Id)
                           .ToDictionary(g => g.Key, g => g.ToList());
        // The root is always in the set, even if it has no children.
        var set = new HashSet<Guid> { rootId };
        var stack = new Stack<Guid>();
        stack.Push(rootId);
        while (stack.Count > 0)
        {
            var id = stack.Pop();
            if (!children.TryGetValue(id, out var cs)) continue;
            foreach (var child in cs)
                if (set.Add(child)) stack.Push(child);
        }
        return set;
    }
}
