/*
 * Manages a tree of storage locations and where collection postcards sit inside them; each method
 * that changes data ends in a single SaveChangesAsync on the shared UserDbContext. Locations keep
 * a SortOrder among siblings, and postcards keep a SortOrderInLocation that the placement methods
 * copy into StoragePosition. MoveLocationAsync walks parent links to reject cycles. DeleteAsync
 * detaches the location's postcards and lifts its children to its parent before removing it. The
 * postcard read methods query without tracking and pass the results to
 * PostcardTypeResolver.AttachAsync before returning them.
 */
using DeskSuite.Localization;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Storage;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;

namespace PostcardDesk.Services.Storage;

/// <summary>
/// Исполнитель правил хранения. Ацикличность вложенности
/// обеспечивается здесь; категории (<see cref="StorageLocationType"/>) —
/// только описательная метка, структура не привязана к её значению.
/// </summary>
public class StorageService : IStorageService
{
    private readonly UserDbContext _db;
    private readonly PostcardTypeResolver _resolver;

    public StorageService(UserDbContext db, PostcardTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    /// <summary>Все точки хранения (плоский список; иерархия/пустые — в вызывающем коде).</summary>
    public async Task<IReadOnlyList<StorageLocation>> GetAllAsync(CancellationToken ct = default) =>
        await _db.StorageLocations.AsNoTracking()
                 .Include(s => s.Postcards)
                 .OrderBy(s => s.SortOrder).ThenBy(s => s.Name)
                 .ToListAsync(ct);

    /// <summary>Типовое создание — вид по <see cref="StorageLocationType"/>.</summary>
    public async Task<Guid> CreateAsync(string name, StorageLocationType type, int? capacity,
        Guid? parentId, CancellationToken ct = default)
    {
        // The cast to int? makes an empty sibling set give null, so the first child gets SortOrder
        // 0. With siblings at 0, 1 and 4, the new location gets 5.
        var max = await _db.StorageLocations.Where(s => s.ParentId == parentId)
            .Select(s => (int?)s.SortOrder)
            .MaxAsync(ct) ?? -1;

        // A null, empty or whitespace name falls back to the localized "TraysNew" string.
        var loc = new StorageLocation
        {
            Name = string.IsNullOrWhiteSpace(name) ? Localizer.Current["TraysNew"] : name.Trim(),
            Type = type,
            Capacity = capacity,
            ParentId = parentId,
            SortOrder = max + 1
        };
        _db.StorageLocations.Add(loc);
        await _db.SaveChangesAsync(ct);
        return loc.Id;
    }

    /// <summary>Переименование и смена типа/вместимости (вид меняется без миграций).</summary>
    public async Task RenameAsync(Guid id, string name, StorageLocationType type,
        int? capacity, CancellationToken ct = default)
    {
        var loc = await _db.StorageLocations.FirstOrDefaultAsync(s => s.Id == id, ct);
        // An unknown id is a silent no-op.
        if (loc is null) return;
        // A blank name keeps the old name, but type and capacity are always overwritten, so
        // passing null clears the capacity.
        if (!string.IsNullOrWhiteSpace(name)) loc.Name = name.Trim();
        loc.Type = type;
        loc.Capacity = capacity;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Перенос точки. Запрет цикла —
    /// отказ <see cref="InvalidOperationException"/>.
    /// </summary>
    public async Task MoveLocationAsync(Guid id, Guid? newParentId, CancellationToken ct = default)
    {
        // Making a location its own parent is ignored silently here, so this case never reaches
        // the cycle check that throws.
        if (id == newParentId) return;

        var loc = await _db.StorageLocations.FirstOrDefaultAsync(s => s.Id == id, ct);
        // If the location is already under this parent, nothing changes, not even its SortOrder.
        if (loc is null || loc.ParentId == newParentId) return;

        // цикл: новый родитель — сама точка или её потомок
        if (newParentId is { } target)
        {
            // Loads the whole id-to-parent map in one query, then climbs from the target towards
            // the root in memory. For A moved under C, where C's parent is B and B's parent is A,
            // the walk visits C, B and then A, and throws. It stops at a root or at an id that is
            // not in the map.
            var parentOf = await _db.StorageLocations.AsNoTracking()
                .Select(s => new { s.Id, s.ParentId })
                .ToDictionaryAsync(x => x.Id, x => x.ParentId, ct);
            var cur = target as Guid?;
            while (cur is { } g)
            {
                if (g == id) throw new InvalidOperationException("hierarchy cycle");
                cur = parentOf.TryGetValue(g, out var p) ? p : null;
            }
        }

        // The moved location is left out of the max so it lands after its new siblings. Its former
        // siblings keep their SortOrder values.
        var max = await _db.StorageLocations.Where(s => s.ParentId == newParentId && s.Id != id)
            .Select(s => (int?)s.SortOrder)
            .MaxAsync(ct) ?? -1;
        loc.ParentId = newParentId;
        loc.SortOrder = max + 1;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Удаление точки мягко: открытка никогда не исчезает молча — без координат и в
    /// «без точки»; подточки поднимаются к предку (<c>SetNull</c> в модели на жёсткое удаление).
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        var loc = await _db.StorageLocations
            .Include(s => s.Postcards)
            .Include(s => s.Children)
            .FirstOrDefaultAsync(s => s.Id == id, ct);
        if (loc is null) return;

        // Each postcard is reset to the same state UnassignAsync produces, so it shows up among
        // the unassigned postcards.
        foreach (var p in loc.Postcards)
        {
            p.StorageLocationId = null;
            p.StoragePosition = null;
            p.PageNumber = null;
            p.SlotNumber = null;
            p.SortOrderInLocation = 0;
        }

        // Children are promoted to the deleted location's parent, which is null when that location
        // was a root.
        var children = await _db.StorageLocations.Where(s => s.ParentId == id).ToListAsync(ct);
        foreach (var child in children) child.ParentId = loc.ParentId;

        _db.StorageLocations.Remove(loc);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>Открытки точки в порядке размещения (просмотр листания) с типом вида.</summary>
    public async Task<IReadOnlyList<CollectionPostcard>> GetLocationPostcardsAsync(
        Guid locationId, CancellationToken ct = default)
    {
        // SortOrderInLocation decides the order, and page and slot only break ties.
        var items = await _db.CollectionPostcards.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.StorageLocationId == locationId)
            .OrderBy(c => c.SortOrderInLocation)
            .ThenBy(c => c.PageNumber)
            .ThenBy(c => c.SlotNumber)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    /// <summary>Открытки «без точки хранения» (отдельный блок раздела).</summary>
    public async Task<IReadOnlyList<CollectionPostcard>> GetUnassignedAsync(CancellationToken ct = default)
    {
        // Newest postcards come first.
        var items = await _db.CollectionPostcards.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.StorageLocationId == null)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    /// <summary>Даже заполнения: фактическое/ёмкость по открыткам этой точки.</summary>
    public async Task<StorageCapacity> GetCapacityAsync(Guid locationId, CancellationToken ct = default)
    {
        // A missing location gives a null capacity, and its count is whatever postcards still
        // reference that id.
        var count = await _db.CollectionPostcards
            .CountAsync(c => c.StorageLocationId == locationId, ct);
        var cap = await _db.StorageLocations.Where(s => s.Id == locationId)
            .Select(s => s.Capacity).FirstOrDefaultAsync(ct);
        return new StorageCapacity(count, cap);
    }

    /// <summary>
    /// Учёт открытки в точке: конец потока (по умолчанию) или заданная позиция; координаты
    /// альбома задаются отдельно через него же. «Без точки» — остаётся в каталоге.
    /// </summary>
    public async Task AssignAsync(Guid postcardId, Guid locationId, int? pageNumber = null,
        int? slotNumber = null, int? sortOrder = null, CancellationToken ct = default)
    {
        var item = await _db.CollectionPostcards.FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (item is null) return;

        // An explicit sortOrder is stored as given without shifting other postcards. Without one,
        // the postcard is placed after the current maximum.
        var order = sortOrder ?? await NextOrderAsync(locationId, ct);
        item.StorageLocationId = locationId;
        // Page and slot are always overwritten, so omitting them clears any previous album
        // coordinates.
        item.PageNumber = pageNumber;
        item.SlotNumber = slotNumber;
        item.SortOrderInLocation = order;
        item.StoragePosition = order;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>Снятие с точки: становится «без точки хранения», не удаляется.</summary>
    public async Task UnassignAsync(Guid postcardId, CancellationToken ct = default)
    {
        var item = await _db.CollectionPostcards.FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (item is null) return;
        item.StorageLocationId = null;
        item.StoragePosition = null;
        item.PageNumber = null;
        item.SlotNumber = null;
        item.SortOrderInLocation = 0;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Порядок в точке: порядковый номер = новый порядок. Существующие открытки — по
    /// списку; не упомянутые в списке — в конец (по текущему порядку), позиции перевыставлены.
    /// </summary>
    public async Task ReorderAsync(Guid locationId, IReadOnlyList<Guid> orderedPostcardIds,
        CancellationToken ct = default)
    {
        var items = await _db.CollectionPostcards
            .Where(c => c.StorageLocationId == locationId)
            .ToListAsync(ct);

        // If an id appears twice in the list, its later index wins. Ids of postcards that are not
        // in this location never match and are ignored.
        var rank = new Dictionary<Guid, int>();
        for (var i = 0; i < orderedPostcardIds.Count; i++)
            rank[orderedPostcardIds[i]] = i;

        var tail = orderedPostcardIds.Count;
        // Postcards that are not in the list get the key tail plus their current order, so with
        // non-negative orders they sort after every listed one and keep their relative order. For
        // the list [X, Y] (tail 2), Z at order 0 gets key 2 and W at order 5 gets key 7, giving X,
        // Y, Z, W, which are renumbered 0 to 3.
        var ordered = items.OrderBy(c => rank.TryGetValue(c.Id, out var r) ? r : tail + c.SortOrderInLocation).ToList();
        for (var i = 0; i < ordered.Count; i++)
        {
            ordered[i].SortOrderInLocation = i;
            ordered[i].StoragePosition = i;
        }
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>Перенос между точками: перепривязка + позиция; внутри точки — перестановка.</summary>
    public async Task MovePostcardAsync(Guid postcardId, Guid targetLocationId,
        int? targetIndex = null, CancellationToken ct = default)
    {
        var item = await _db.CollectionPostcards.FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (item is null) return;

        // This is checked before StorageLocationId is overwritten.
        var sameLocation = item.StorageLocationId == targetLocationId;
        // The moved postcard is excluded, so targetIndex counts positions among the other
        // postcards.
        var list = await _db.CollectionPostcards
            .Where(c => c.StorageLocationId == targetLocationId && c.Id != postcardId)
            .OrderBy(c => c.SortOrderInLocation)
            .ToListAsync(ct);

        item.StorageLocationId = targetLocationId;
        // Album coordinates are cleared only when the postcard changes location.
        if (!sameLocation)
        {
            item.PageNumber = null;
            item.SlotNumber = null;
        }

        // With 3 other postcards, a request of 10 becomes 3, the end of the list, and -2 becomes
        // 0. No request also means the end.
        var index = targetIndex is { } requested ? Math.Clamp(requested, 0, list.Count) : list.Count;
        list.Insert(index, item);
        // Only the target location is renumbered, and the source location keeps its old numbering.
        for (var i = 0; i < list.Count; i++)
        {
            list[i].SortOrderInLocation = i;
            list[i].StoragePosition = i;
        }
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns 0 for an empty location, otherwise the largest SortOrderInLocation plus one.
    /// </summary>
    private async Task<int> NextOrderAsync(Guid locationId, CancellationToken ct) =>
        (await _db.CollectionPostcards
            .Where(c => c.StorageLocationId == locationId)
            .Select(c => (int?)c.SortOrderInLocation)
            .MaxAsync(ct) ?? -1) + 1;
}
