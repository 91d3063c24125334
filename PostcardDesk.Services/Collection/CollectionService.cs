/*
 * Reads and writes a user's collection postcards through the EF Core context. Every read that
 * returns postcards passes them to the type resolver before returning. List reads are untracked,
 * load only images and sort newest first, while the single-postcard read loads all six child
 * collections. Writes load the tracked row, copy fields or replace child rows, and call
 * SaveChangesAsync once per call. Most writes aimed at a postcard id that does not exist return
 * without doing anything.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;

namespace PostcardDesk.Services.Collection;

public class CollectionService : ICollectionService
{
    /// <summary>
    /// Writes change entities this context tracks and persist them with SaveChangesAsync. List and
    /// detail reads use AsNoTracking, so edits to the objects they return are not saved.
    /// </summary>
    private readonly UserDbContext _db;
    private readonly PostcardTypeResolver _resolver;

    public CollectionService(UserDbContext db, PostcardTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    /// <summary>
    /// Only Images is included here, not stamps, postmarks or other children, so list callers get
    /// lighter rows. The resolver gets the whole list in one call after the query has run.
    /// </summary>
    public async Task<IReadOnlyList<CollectionPostcard>> GetAllAsync(CancellationToken ct = default)
    {
        var items = await _db.CollectionPostcards
            .AsNoTracking()
            .Include(c => c.Images)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    /// <summary>
    /// The single-postcard view includes all six child collections. The resolver is called only
    /// when a row was found, with the item wrapped in a one-element collection.
    /// </summary>
    public async Task<CollectionPostcard?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        var item = await _db.CollectionPostcards
            .AsNoTracking()
            .Include(c => c.Images)
            .Include(c => c.Postmarks)
            .Include(c => c.Stamps)
            .Include(c => c.ConditionAssessments)
            .Include(c => c.AcquisitionEvents)
            .Include(c => c.Valuations)
            .FirstOrDefaultAsync(c => c.Id == id, ct);
        if (item is not null) await _resolver.AttachAsync([item], ct);
        return item;
    }

    /// <summary>
    /// CreatedAt and UpdatedAt get the same instant, so a new card starts out unmodified. The Id is
    /// read after saving, from the same instance that was added.
    /// </summary>
    public async Task<Guid> AddAsync(CollectionPostcard postcard, CancellationToken ct = default)
    {
        postcard.CreatedAt = DateTime.UtcNow;
        postcard.UpdatedAt = postcard.CreatedAt;
        _db.CollectionPostcards.Add(postcard);
        await _db.SaveChangesAsync(ct);
        return postcard.Id;
    }

    public async Task SetFavoriteAsync(Guid id, bool isFavorite, CancellationToken ct = default)
    {
        // This query is tracked, so setting the flag and saving issues an update for this row
        // alone.
        var entity = await _db.CollectionPostcards.FirstOrDefaultAsync(c => c.Id == id, ct);
        if (entity is null) return;
        entity.IsFavorite = isFavorite;
        entity.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Copies scalar fields from the caller's object onto the tracked row. CreatedAt and every
    /// child collection are left untouched. A property added to the entity must also be copied
    /// here, or edits to it are silently dropped.
    /// </summary>
    public async Task UpdateAsync(CollectionPostcard postcard, CancellationToken ct = default)
    {
        var entity = await _db.CollectionPostcards.FirstOrDefaultAsync(c => c.Id == postcard.Id, ct);
        if (entity is null) return;

        entity.PostcardTypeId = postcard.PostcardTypeId;
        entity.CustomPostcardTypeId = postcard.CustomPostcardTypeId;
        entity.InventoryNumber = postcard.InventoryNumber;
        entity.IsUsed = postcard.IsUsed;
        entity.IsWritten = postcard.IsWritten;
        entity.HasStamp = postcard.HasStamp;
        entity.IsStampRemoved = postcard.IsStampRemoved;
        entity.PostmarkDate = postcard.PostmarkDate;
        entity.PostmarkDateText = postcard.PostmarkDateText;
        entity.PostmarkPlaceId = postcard.PostmarkPlaceId;
        entity.PostmarkText = postcard.PostmarkText;
        entity.SenderName = postcard.SenderName;
        entity.RecipientName = postcard.RecipientName;
        entity.RecipientAddress = postcard.RecipientAddress;
        entity.MessageTranscription = postcard.MessageTranscription;
        entity.MessageTranslation = postcard.MessageTranslation;
        entity.OverallGrade = postcard.OverallGrade;
        entity.ConditionNotes = postcard.ConditionNotes;
        entity.PurchasePrice = postcard.PurchasePrice;
        entity.PurchaseCurrency = postcard.PurchaseCurrency;
        entity.PurchaseDate = postcard.PurchaseDate;
        entity.Seller = postcard.Seller;
        entity.PurchasePlace = postcard.PurchasePlace;
        entity.EstimatedValue = postcard.EstimatedValue;
        entity.EstimatedCurrency = postcard.EstimatedCurrency;
        entity.EstimatedAt = postcard.EstimatedAt;
        entity.EstimationSource = postcard.EstimationSource;
        entity.StorageLocationId = postcard.StorageLocationId;
        entity.StoragePosition = postcard.StoragePosition;
        entity.IsFavorite = postcard.IsFavorite;
        entity.IsDuplicate = postcard.IsDuplicate;
        entity.IsForSale = postcard.IsForSale;
        entity.IsForTrade = postcard.IsForTrade;
        entity.IsWanted = postcard.IsWanted;
        entity.IsUnidentified = postcard.IsUnidentified;
        entity.Notes = postcard.Notes;
        entity.UpdatedAt = DateTime.UtcNow;

        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Only user-owned images on the same face as the new image are removed. Catalogue images and
    /// the other face stay. The removal and the insert are persisted by one SaveChangesAsync.
    /// </summary>
    public async Task ReplaceImageAsync(Guid postcardId, PostcardImage image, CancellationToken ct = default)
    {
        var entity = await _db.CollectionPostcards
            .Include(c => c.Images)
            .FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (entity is null) return;

        // Bestehendes Benutzerbild fuer diese Seite ersetzen.
        var existing = entity.Images.Where(i => i.IsUserOwned && i.Face == image.Face).ToList();
        _db.PostcardImages.RemoveRange(existing);

        // Any Id the caller supplied is replaced. Clearing PostcardTypeId and setting IsUserOwned
        // makes the image belong to this postcard only, so the next replacement for this face will
        // find and remove it.
        image.Id = Guid.NewGuid();
        image.CollectionPostcardId = postcardId;
        image.PostcardTypeId = null;
        image.IsUserOwned = true;

        _db.PostcardImages.Add(image);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Replace-all semantics: every stored event is deleted and the given ones are inserted. An
    /// empty sequence clears the history.
    /// </summary>
    public async Task SetAcquisitionHistoryAsync(Guid postcardId, IEnumerable<AcquisitionEvent> events, CancellationToken ct = default)
    {
        var entity = await _db.CollectionPostcards
            .Include(c => c.AcquisitionEvents)
            .FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (entity is null) return;

        _db.AcquisitionEvents.RemoveRange(entity.AcquisitionEvents);
        var order = 0;
        foreach (var ev in events)
        {
            // A caller-supplied Id is kept, and only an empty Guid gets a fresh one.
            ev.Id = ev.Id == Guid.Empty ? Guid.NewGuid() : ev.Id;
            ev.CollectionPostcardId = postcardId;
            // Order follows the enumeration order of the input. Three events get Order 0, 1 and 2,
            // whatever values they carried.
            ev.Order = order++;
            _db.AcquisitionEvents.Add(ev);
        }
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Uses the same replace-all pattern as the acquisition history but sets no ordering.
    /// </summary>
    public async Task SetConditionAssessmentsAsync(Guid postcardId, IEnumerable<ConditionAssessment> assessments, CancellationToken ct = default)
    {
        var entity = await _db.CollectionPostcards
            .Include(c => c.ConditionAssessments)
            .FirstOrDefaultAsync(c => c.Id == postcardId, ct);
        if (entity is null) return;

        _db.ConditionAssessments.RemoveRange(entity.ConditionAssessments);
        foreach (var item in assessments)
        {
            item.Id = item.Id == Guid.Empty ? Guid.NewGuid() : item.Id;
            item.CollectionPostcardId = postcardId;
            // Clearing the navigation leaves the foreign key set above as the only link to the
            // postcard.
            item.CollectionPostcard = null!;
            _db.ConditionAssessments.Add(item);
        }
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// An empty Id always creates a new type. A non-empty Id that matches no row also creates one
    /// and keeps the caller's Id.
    /// </summary>
    public async Task<Guid> UpsertCustomTypeAsync(CustomPostcardType type, CancellationToken ct = default)
    {
        var existing = type.Id == Guid.Empty
            ? null
            : await _db.CustomPostcardTypes.FirstOrDefaultAsync(t => t.Id == type.Id, ct);

        if (existing is null)
        {
            if (type.Id == Guid.Empty) type.Id = Guid.NewGuid();
            type.CreatedAt = DateTime.UtcNow;
            type.UpdatedAt = type.CreatedAt;
            _db.CustomPostcardTypes.Add(type);
            await _db.SaveChangesAsync(ct);
            return type.Id;
        }

        // Copies editable fields onto the stored type while CreatedAt keeps its original value.
        // The Id returned is the existing one.
        existing.Title = type.Title;
        existing.PrintedCaption = type.PrintedCaption;
        existing.Description = type.Description;
        existing.PublisherName = type.PublisherName;
        existing.PrinterName = type.PrinterName;
        existing.PhotographerName = type.PhotographerName;
        existing.IllustratorName = type.IllustratorName;
        existing.SeriesName = type.SeriesName;
        existing.PublisherReference = type.PublisherReference;
        existing.SeriesNumber = type.SeriesNumber;
        existing.PlaceId = type.PlaceId;
        existing.PlaceText = type.PlaceText;
        existing.EstimatedYearFrom = type.EstimatedYearFrom;
        existing.EstimatedYearTo = type.EstimatedYearTo;
        existing.DateDisplay = type.DateDisplay;
        existing.Era = type.Era;
        existing.BackType = type.BackType;
        existing.ProductionType = type.ProductionType;
        existing.PrintTechnique = type.PrintTechnique;
        existing.ColorMode = type.ColorMode;
        existing.Orientation = type.Orientation;
        existing.WidthMm = type.WidthMm;
        existing.HeightMm = type.HeightMm;
        existing.FormatName = type.FormatName;
        existing.Keywords = type.Keywords;
        existing.Notes = type.Notes;
        existing.LinkedPostcardTypeId = type.LinkedPostcardTypeId;
        existing.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);
        return existing.Id;
    }

    /// <summary>
    /// An untracked lookup that returns null when no custom type has this id.
    /// </summary>
    public Task<CustomPostcardType?> GetCustomTypeAsync(Guid id, CancellationToken ct = default) =>
        _db.CustomPostcardTypes.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, ct);

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // FindAsync can return an entity this context already tracks without querying the
        // database. Only the postcard row is removed explicitly here.
        var entity = await _db.CollectionPostcards.FindAsync([id], ct);
        if (entity is null) return;
        _db.CollectionPostcards.Remove(entity);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<string> SuggestInventoryNumberAsync(CancellationToken ct = default)
    {
        // The count and the list of used numbers come from two separate queries. The whole
        // InventoryNumber column is loaded into a set so each candidate can be checked in memory.
        var count = await _db.CollectionPostcards.CountAsync(ct);
        var used = (await _db.CollectionPostcards.Select(c => c.InventoryNumber).ToListAsync(ct)).ToHashSet();
        // The suggestion is row count plus one, padded to four digits: 41 cards give "CP-0042",
        // and 12345 cards give "CP-12346" with no truncation. A number already in use (after
        // deletions) is skipped for the next free one.
        while (used.Contains($"CP-{(count + 1):0000}")) count++;
        return $"CP-{(count + 1):0000}";
    }

    /// <summary>
    /// A postcard is included when any one of the three flags is set. A duplicate not marked for
    /// sale or trade still appears.
    /// </summary>
    public async Task<IReadOnlyList<CollectionPostcard>> GetForSaleAsync(CancellationToken ct = default)
    {
        var items = await _db.CollectionPostcards
            .AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.IsForSale || c.IsForTrade || c.IsDuplicate)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }

    /// <summary>
    /// Returns postcards flagged as unidentified, with images and resolver data, newest first.
    /// </summary>
    public async Task<IReadOnlyList<CollectionPostcard>> GetUnidentifiedAsync(CancellationToken ct = default)
    {
        var items = await _db.CollectionPostcards
            .AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.IsUnidentified)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(items, ct);
        return items;
    }
}
