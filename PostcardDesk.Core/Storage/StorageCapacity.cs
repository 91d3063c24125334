namespace PostcardDesk.Core.Storage;

/// <summary>
/// Fill ratio of a storage: number of postcards against the declared capacity.
/// <see cref="Capacity"/> <c>null</c> = capacity unknown: no free slot shown.
/// </summary>
public readonly record struct StorageCapacity(int Count, int? Capacity)
{
    /// <summary>Free slots (null if capacity unknown, floored at 0).</summary>
    public int? FreeSlots => Capacity is { } cap ? Math.Max(0, cap - Count) : null;

    /// <summary>True if the capacity has been reached (defined capacity, count ≥ capacity).</summary>
    public bool IsFull => Capacity is { } cap && Count >= cap;
}
