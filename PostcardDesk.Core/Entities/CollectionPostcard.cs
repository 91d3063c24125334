/*
 * Entity for one physically owned postcard copy, optionally linked to a canonical PostcardType, to
 * a personal specimen by id only, and to a StorageLocation. Postal usage, condition grade,
 * purchase and estimate data are held inline. Child lists hold images, postmarks, stamps, defects,
 * acquisition steps and valuations, and each list starts empty.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Exemplaire physique possédé, avec son annotation personnelle et sa logistique.</summary>
public class CollectionPostcard
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Nullable, so a copy may exist without a canonical type; CustomPostcardTypeId is kept as an
    /// id only, with no navigation property.
    /// </summary>
    public Guid? PostcardTypeId { get; set; }
    public PostcardType? PostcardType { get; set; }

    /// <summary>Spécimen personnel, renseigné si cet exemplaire ne relève pas d'un type CIRCA connu.</summary>
    public Guid? CustomPostcardTypeId { get; set; }

    /// <summary>Référence interne, alphanumérique (« INV-00042 », « 21-B-Paris ») au choix du collectionneur.</summary>
    public string InventoryNumber { get; set; } = string.Empty;

    /// <summary>État et usage postal de la carte.</summary>
    public bool IsUsed { get; set; }
    public bool IsWritten { get; set; }
    public bool HasStamp { get; set; }
    public bool IsStampRemoved { get; set; }
    public DateOnly? PostmarkDate { get; set; }
    /// <summary>
    /// Raw postmark date text, held beside the typed PostmarkDate so that both forms can be kept.
    /// </summary>
    public string? PostmarkDateText { get; set; }
    /// <summary>
    /// Only an id is kept for the postmark place, with no Place navigation on this entity.
    /// </summary>
    public Guid? PostmarkPlaceId { get; set; }
    public string? PostmarkText { get; set; }
    public string? SenderName { get; set; }
    public string? RecipientName { get; set; }
    public string? RecipientAddress { get; set; }
    public string? MessageTranscription { get; set; }
    public string? MessageTranslation { get; set; }

    /// <summary>Grade global d'état.</summary>
    public PostcardGrade OverallGrade { get; set; }
    public string? ConditionNotes { get; set; }

    /// <summary>Achat.</summary>
    public decimal? PurchasePrice { get; set; }
    public string? PurchaseCurrency { get; set; }
    public DateOnly? PurchaseDate { get; set; }
    public string? Seller { get; set; }
    public string? PurchasePlace { get; set; }

    /// <summary>Estimation datée.</summary>
    public decimal? EstimatedValue { get; set; }
    public string? EstimatedCurrency { get; set; }
    public DateOnly? EstimatedAt { get; set; }
    public string? EstimationSource { get; set; }

    /// <summary>Logistique.</summary>
    public Guid? StorageLocationId { get; set; }
    public StorageLocation? StorageLocation { get; set; }
    /// <summary>
    /// StoragePosition, PageNumber and SlotNumber are nullable and independent, so a copy can be
    /// placed within its location by any combination of them.
    /// </summary>
    public int? StoragePosition { get; set; }
    public int? PageNumber { get; set; }
    public int? SlotNumber { get; set; }
    /// <summary>
    /// Non-nullable order inside the location, defaulting to 0, so unsorted copies all tie at 0.
    /// </summary>
    public int SortOrderInLocation { get; set; }

    /// <summary>Indicateurs transversaux.</summary>
    public bool IsFavorite { get; set; }
    public bool IsDuplicate { get; set; }
    public bool IsForSale { get; set; }
    public bool IsForTrade { get; set; }
    public bool IsWanted { get; set; }
    public bool IsUnidentified { get; set; }
    public string? Notes { get; set; }

    public List<PostcardImage> Images { get; set; } = [];
    public List<Postmark> Postmarks { get; set; } = [];
    public List<AttachedStamp> Stamps { get; set; } = [];
    public List<ConditionAssessment> ConditionAssessments { get; set; } = [];
    public List<AcquisitionEvent> AcquisitionEvents { get; set; } = [];
    public List<ValuationEntry> Valuations { get; set; } = [];

    /// <summary>
    /// Both timestamps default to DateTime.UtcNow at construction, and UpdatedAt is not refreshed
    /// by this class itself.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
