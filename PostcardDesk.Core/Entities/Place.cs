namespace PostcardDesk.Core.Entities;

/// <summary>Lieu hiérarchique.</summary>
public class Place
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;

    /// <summary>Lieu parent, null pour un lieu racine.</summary>
    public Guid? ParentId { get; set; }

    /// <summary>Nom historique ou variante du lieu, par exemple Rochefort-sur-Mer pour Rochefort.</summary>
    public string? HistoricalName { get; set; }

    public PlaceType Type { get; set; }

    /// <summary>Identifiants géographiques.</summary>
    public string? CountryCode { get; set; }
    public string? AdministrativeCode { get; set; }
    /// <summary>
    /// Nullable decimals, so a place may have no coordinates.
    /// </summary>
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }

    public string? Notes { get; set; }

    public Place? Parent { get; set; }
    public List<Place> Children { get; set; } = [];
}
