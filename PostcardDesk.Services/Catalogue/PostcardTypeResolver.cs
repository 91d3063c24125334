/*
 * Fills the PostcardType navigation of collection entries from the catalog context, and loads
 * single types with their images, publisher and place.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;

namespace PostcardDesk.Services.Catalogue;

/// <summary>
/// Resolves the catalog side of collection entries. Catalog types live in a
/// separate database, so the join is done in memory after a batched query.
/// </summary>
public class PostcardTypeResolver
{
    private readonly CatalogDbContext _catalog;

    public PostcardTypeResolver(CatalogDbContext catalog)
    {
        _catalog = catalog;
    }

    public async Task AttachAsync(IReadOnlyCollection<CollectionPostcard> postcards, CancellationToken ct = default)
    {
        var ids = postcards
            .Where(c => c.PostcardTypeId != null)
            .Select(c => c.PostcardTypeId!.Value)
            .Distinct()
            .ToList();
        // With no linked type ids it returns before querying, leaving every entry unchanged.
        if (ids.Count == 0) return;

        var types = await _catalog.PostcardTypes
            .AsNoTracking()
            .Include(t => t.Images)
            .Include(t => t.Publisher)
            .Include(t => t.Place)
            .Include(t => t.PrimaryTheme)
            .Include(t => t.Series)
            .Where(t => ids.Contains(t.Id))
            .ToListAsync(ct);
        // The lookup lets the loop below match each entry to its type in one pass.
        var byId = types.ToDictionary(t => t.Id);

        // Entries whose type id has no match in the catalog keep their current PostcardType.
        foreach (var c in postcards)
            if (c.PostcardTypeId.HasValue && byId.TryGetValue(c.PostcardTypeId.Value, out var t))
                c.PostcardType = t;
    }

    /// <summary>
    /// Includes fewer navigations than AttachAsync (no PrimaryTheme or Series) and yields null when
    /// no type has the id.
    /// </summary>
    public Task<PostcardType?> GetAsync(Guid id, CancellationToken ct = default) =>
        _catalog.PostcardTypes
            .AsNoTracking()
            .Include(t => t.Images)
            .Include(t => t.Publisher)
            .Include(t => t.Place)
            .FirstOrDefaultAsync(t => t.Id == id, ct);
}
