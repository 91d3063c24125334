/*
 * Entity for one stamp on a physical copy, tied to its CollectionPostcard by foreign key and
 * navigation, with every descriptive field optional.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Un timbre apposé sur un exemplaire.</summary>
public class AttachedStamp
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionPostcardId { get; set; }
    public CollectionPostcard CollectionPostcard { get; set; } = null!;

    public string? Description { get; set; }
    public string? Country { get; set; }
    /// <summary>
    /// Face value is kept apart from its Currency, and either may be left empty.
    /// </summary>
    public decimal? FaceValue { get; set; }
    public string? Currency { get; set; }

    /// <summary>Année du timbre.</summary>
    public int? Year { get; set; }
    public string? Notes { get; set; }
}
