namespace PostcardDesk.Core.Entities;

/// <summary>Éditeur commercial, distinct du photographe, de l'imprimeur et de l'illustrateur.</summary>
public class Publisher
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? ShortName { get; set; }
    public string? Country { get; set; }
    /// <summary>
    /// Country is free text, while the city points to a Place.
    /// </summary>
    public Guid? CityPlaceId { get; set; }
    public string? Notes { get; set; }
}
