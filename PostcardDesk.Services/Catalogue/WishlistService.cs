/*
 * Manages the user's wishlist of postcard types in the user context and reads the matching types
 * from the catalog context. The two contexts are queried separately: GetWantedAsync first collects
 * wanted ids from the user side, then loads those types from the catalog.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;

namespace PostcardDesk.Services.Catalogue;

public class WishlistService : IWishlistService
{
    private readonly UserDbContext _user;
    private readonly CatalogDbContext _catalog;

    public WishlistService(UserDbContext user, CatalogDbContext catalog)
    {
        _user = user;
        _catalog = catalog;
    }

    /// <summary>
    /// Rows without a type id are skipped, and duplicates are kept, so a type listed twice yields
    /// its id twice.
    /// </summary>
    public async Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default) =>
        await _user.Wishlist.AsNoTracking()
            .Where(w => w.PostcardTypeId != null)
            .Select(w => w.PostcardTypeId!.Value)
            .ToListAsync(ct);

    public async Task<bool> IsWantedAsync(Guid postcardTypeId, CancellationToken ct = default) =>
        await _user.Wishlist.AsNoTracking().AnyAsync(w => w.PostcardTypeId == postcardTypeId, ct);

    public async Task<IReadOnlyList<PostcardType>> GetWantedAsync(CancellationToken ct = default)
    {
        var ids = await GetWantedIdsAsync(ct);
        // An empty wishlist returns an empty array without touching the catalog.
        if (ids.Count == 0) return Array.Empty<PostcardType>();
        // Ids with no catalog type drop out, so the result can be shorter than the id list.
        return await _catalog.PostcardTypes
            .AsNoTracking()
            .Include(t => t.Images)
            .Include(t => t.Publisher)
            .Include(t => t.Place)
            .Where(t => ids.Contains(t.Id))
            .OrderBy(t => t.Title)
            .ToListAsync(ct);
    }

    public async Task SetWantedAsync(Guid postcardTypeId, bool wanted, CancellationToken ct = default)
    {
        // The row is tracked so Remove below can delete it, and only the first match is acted on.
        var existing = await _user.Wishlist.FirstOrDefaultAsync(w => w.PostcardTypeId == postcardTypeId, ct);
        if (wanted)
        {
            if (existing == null)
                _user.Wishlist.Add(new UserWishlist { PostcardTypeId = postcardTypeId });
        }
        else if (existing != null)
        {
            _user.Wishlist.Remove(existing);
        }
        // Saves even when nothing changed, for example when wanting a type already on the list.
        await _user.SaveChangesAsync(ct);
    }
}
