/*
 * Contract for the user's owned postcards, each keyed by a Guid. AddAsync returns the new card's
 * id and UpsertCustomTypeAsync returns the custom type's id, so callers can use those ids to link
 * records afterwards. Acquisition history and condition assessments are passed to their setters as
 * sequences for one card at a time. The favourite flag and the image have their own setters.
 * Further queries list for-sale and unidentified cards and suggest the next inventory number.
 */
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Collection;

public interface ICollectionService
{
    Task<IReadOnlyList<CollectionPostcard>> GetAllAsync(CancellationToken ct = default);
    Task<CollectionPostcard> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<Guid> AddAsync(CollectionPostcard postcard, CancellationToken ct = default);
    Task UpdateAsync(CollectionPostcard postcard, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task SetFavoriteAsync(Guid id, bool isFavorite, CancellationToken ct = default);
    Task ReplaceImageAsync(Guid postcardId, PostcardImage image, CancellationToken ct = default);
    Task SetAcquisitionHistoryAsync(Guid postcardId, IEnumerable<AcquisitionEvent> events, CancellationToken ct = default);
    Task SetConditionAssessmentsAsync(Guid postcardId, IEnumerable<ConditionAssessment> assessments, CancellationToken ct = default);
    Task<Guid> UpsertCustomTypeAsync(CustomPostcardType type, CancellationToken ct = default);
    Task<CustomPostcardType> GetCustomTypeAsync(Guid id, CancellationToken ct = default);

    // Next free inventory code, e.g. NUM-02501.
    Task<string> SuggestInventoryNumberAsync(CancellationToken ct = default);

    // For-sale cards, newest first. Drives the dashboard's For Sale panel.
    Task<IReadOnlyList<CollectionPostcard>> GetForSaleAsync(CancellationToken ct = default);

    // Cards awaiting identification.
    Task<IReadOnlyList<CollectionPostcard>> GetUnidentifiedAsync(CancellationToken ct = default);
}
