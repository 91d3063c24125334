using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Catalogue;

// A catalogue entry the user wants to acquire (distinct from collection postcards).
public interface IWishlistService
{
    /// <summary>
    /// Full wishlist entries; use GetWantedIdsAsync when only membership is needed.
    /// </summary>
    Task<IReadOnlyList<PostcardType>> GetWantedAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default);
    Task<bool> IsWantedAsync(Guid postcardTypeId, CancellationToken ct = default);
    /// <summary>
    /// Passing false removes the entry from the wishlist.
    /// </summary>
    Task SetWantedAsync(Guid postcardTypeId, bool wanted, CancellationToken ct = default);
}
