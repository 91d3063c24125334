/*
 * Entity for one dated, sourced value estimate of a copy, tied to it by a required foreign key.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Valeur estimée d'un exemplaire, datée et sourcée.</summary>
public class ValuationEntry
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionPostcardId { get; set; }
    public CollectionPostcard CollectionPostcard { get; set; } = null!;

    public decimal Amount { get; set; }
    /// <summary>
    /// Currency defaults to EUR, and the date defaults to the current UTC time at creation.
    /// </summary>
    public string Currency { get; set; } = "EUR";
    public DateTime ValuationDate { get; set; } = DateTime.UtcNow;
    public string Source { get; set; } = string.Empty;
    public string? SourceUrl { get; set; }
    public string? GradeAtValuation { get; set; }
    public string? Notes { get; set; }
}
