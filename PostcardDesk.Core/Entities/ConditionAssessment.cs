namespace PostcardDesk.Core.Entities;

/// <summary>Un défaut constaté sur un exemplaire, avec sa sévérité et son commentaire.</summary>
public class ConditionAssessment
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionPostcardId { get; set; }
    public CollectionPostcard CollectionPostcard { get; set; } = null!;

    /// <summary>Libellé libre du défaut.</summary>
    public string Defect { get; set; } = string.Empty;

    /// <summary>
    /// Severity is a plain integer; no range is enforced here.
    /// </summary>
    public int Severity { get; set; }
    public string? Notes { get; set; }
}
