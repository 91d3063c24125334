using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Storage;

public interface IStorageService
{
    Task<IReadOnlyList<StorageLocation>> GetAllAsync(CancellationToken ct = default);

    /// <summary>
    /// A null parentId makes a top-level location; a null capacity leaves it unbounded.
    /// </summary>
    Task<Guid> CreateAsync(string name, StorageLocationType type, int? capacity, Guid? parentId,
        CancellationToken ct = default);

    Task RenameAsync(Guid id, string name, StorageLocationType type, int? capacity,
        CancellationToken ct = default);

    // Reparent a location (top-level / into a binder / into an album…); structural change.
    Task MoveLocationAsync(Guid id, Guid? newParentId, CancellationToken ct = default);

    /// <summary>
    /// Removes the location by id.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken ct = default);

    Task<IReadOnlyList<CollectionPostcard>> GetLocationPostcardsAsync(Guid locationId,
        CancellationToken ct = default);

    Task<IReadOnlyList<CollectionPostcard>> GetUnassignedAsync(CancellationToken ct = default);

    /// <summary>
    /// Capacity figures for one location.
    /// </summary>
    Task<StorageCapacity> GetCapacityAsync(Guid locationId, CancellationToken ct = default);

    /// <summary>
    /// Page, slot and sort order are optional positions inside the location.
    /// </summary>
    Task AssignAsync(Guid postcardId, Guid locationId,
        int? pageNumber = null, int? slotNumber = null, int? sortOrder = null,
        CancellationToken ct = default);

    Task UnassignAsync(Guid postcardId, CancellationToken ct = default);

    // Reorders the cards of a location to match the given id order.
    Task ReorderAsync(Guid locationId, IReadOnlyList<Guid> orderedPostcardIds,
        CancellationToken ct = default);

    // Move a card to another location, positioned at targetIndex when given,
    // otherwise appended.
    Task MovePostcardAsync(Guid postcardId, Guid targetLocationId, int? targetIndex = null,
        CancellationToken ct = default);
}
