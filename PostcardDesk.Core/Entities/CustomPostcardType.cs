/*
 * Entity for a user's own postcard specimen. It mirrors the descriptive fields of PostcardType,
 * but stores publisher, printer, creators and series as free names rather than linked entities.
 * Place can be given both by id and as text.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Spécimen personnel, hors corpus CIRCA.</summary>
public class CustomPostcardType
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = string.Empty;
    public string? PrintedCaption { get; set; }
    public string? Description { get; set; }
    public string? PublisherName { get; set; }
    public string? PrinterName { get; set; }
    public string? PhotographerName { get; set; }
    public string? IllustratorName { get; set; }
    public string? SeriesName { get; set; }
    public string? PublisherReference { get; set; }
    public string? SeriesNumber { get; set; }
    public Guid? PlaceId { get; set; }
    public string? PlaceText { get; set; }
    /// <summary>
    /// EstimatedYearFrom and EstimatedYearTo bound a dating range, for example 1905 to 1910, while
    /// DateDisplay holds the text shown to the user.
    /// </summary>
    public int? EstimatedYearFrom { get; set; }
    public int? EstimatedYearTo { get; set; }
    public string? DateDisplay { get; set; }
    public PostcardEra Era { get; set; }
    public PostcardBackType BackType { get; set; }
    public PostcardProductionType ProductionType { get; set; }
    /// <summary>
    /// Among the enum fields only PrintTechnique is nullable, so it can be left unknown.
    /// </summary>
    public PrintTechnique? PrintTechnique { get; set; }
    public ColorMode ColorMode { get; set; }
    public Orientation Orientation { get; set; }
    public decimal? WidthMm { get; set; }
    public decimal? HeightMm { get; set; }
    public string? FormatName { get; set; }
    public string? Keywords { get; set; }
    public string? Notes { get; set; }

    /// <summary>Type CIRCA reconnu après coup comme identique à ce spécimen.</summary>
    public Guid? LinkedPostcardTypeId { get; set; }

    /// <summary>
    /// Both timestamps default to UTC time at construction.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
