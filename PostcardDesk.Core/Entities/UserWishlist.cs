namespace PostcardDesk.Core.Entities;

/// <summary>Liste d'envies personnelle, avec liaison optionnelle vers un type connu ou recherche libre.</summary>
public class UserWishlist
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Renseigné seulement si l'envie porte sur un type du corpus CIRCA, sinon champs libres seuls.</summary>
    public Guid? PostcardTypeId { get; set; }

    /// <summary>
    /// All search fields are free text, so an entry can exist with no catalogue type.
    /// </summary>
    public string? Query { get; set; }
    public string? PlaceText { get; set; }
    public string? Publisher { get; set; }
    public string? SeriesText { get; set; }
    public string? ThemeText { get; set; }
    public string? ExternalSearchUrl { get; set; }
    public string? Notes { get; set; }
    public decimal? TargetPrice { get; set; }
    /// <summary>
    /// Priority has no range set here.
    /// </summary>
    public int? Priority { get; set; }
    public DateTime AddedAt { get; set; } = DateTime.UtcNow;
}
