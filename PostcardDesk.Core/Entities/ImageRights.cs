/*
 * Entity recording an image's provenance and licence: source, author, licence name and link,
 * attribution text, and the date the rights were checked.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Droits d'une image.</summary>
public class ImageRights
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string? Source { get; set; }
    public string? OriginalUrl { get; set; }
    public string? Author { get; set; }
    public string? RightsStatus { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseUrl { get; set; }
    public string? Attribution { get; set; }
    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool CommercialUseAllowed { get; set; }
    public DateOnly? VerifiedOn { get; set; }
    public string? Notes { get; set; }
}
