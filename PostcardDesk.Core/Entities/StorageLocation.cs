/*
 * Entity for a storage place that nests through ParentId, Parent and Children, and lists the
 * copies it holds.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Emplacement physique hiérarchique.</summary>
public class StorageLocation
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// New locations default to Box.
    /// </summary>
    public StorageLocationType Type { get; set; } = StorageLocationType.Box;

    /// <summary>Parenté récursive, null pour un emplacement racine.</summary>
    public Guid? ParentId { get; set; }
    public StorageLocation? Parent { get; set; }

    public int? Capacity { get; set; }
    /// <summary>
    /// Ordering among locations defaults to 0, so unsorted siblings tie.
    /// </summary>
    public int SortOrder { get; set; }
    public string? Notes { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public List<StorageLocation> Children { get; set; } = [];
    public List<CollectionPostcard> Postcards { get; set; } = [];
}
