namespace PostcardDesk.Core.Entities;

/// <summary>Une étape du suivi d'acquisition d'un exemplaire.</summary>
public class AcquisitionEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Foreign key to the owning copy; the navigation below is declared non-null with null!, so it
    /// is only valid once loaded or assigned.
    /// </summary>
    public Guid CollectionPostcardId { get; set; }
    public CollectionPostcard CollectionPostcard { get; set; } = null!;

    public AcquisitionEventType EventType { get; set; } = AcquisitionEventType.Purchase;
    public DateOnly? Date { get; set; }

    /// <summary>Vendeur ou acquéreur, nom libre.</summary>
    public string? Counterparty { get; set; }

    /// <summary>Lieu, nom libre.</summary>
    public string? Place { get; set; }

    /// <summary>
    /// Price and Currency are independent nullable fields; nothing here ties one to the other.
    /// </summary>
    public decimal? Price { get; set; }
    public string? Currency { get; set; }

    /// <summary>Pièce jointe documentant l'étape.</summary>
    public string? DocumentPath { get; set; }

    public string? Notes { get; set; }

    /// <summary>Rang dans la chaîne, pour l'affichage.</summary>
    public int Order { get; set; }
}
