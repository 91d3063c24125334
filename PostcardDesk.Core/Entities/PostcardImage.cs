namespace PostcardDesk.Core.Entities;

/// <summary>Image rattachée soit à un type canonique, soit à un exemplaire physique.</summary>
public class PostcardImage
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Both owner keys are nullable; the summary expects exactly one to be set.
    /// </summary>
    public Guid? PostcardTypeId { get; set; }
    public PostcardType? PostcardType { get; set; }

    public Guid? CollectionPostcardId { get; set; }
    public CollectionPostcard? CollectionPostcard { get; set; }

    public PostcardFace Face { get; set; }

    public string LocalPath { get; set; } = string.Empty;
    public string? ThumbnailPath { get; set; }
    public string? OriginalPath { get; set; }

    /// <summary>
    /// Hash stays nullable for images stored without one, unlike StoredImage, which always has one.
    /// </summary>
    public string? Sha256 { get; set; }
    public string? PerceptualHash { get; set; }

    /// <summary>Droits et provenance.</summary>
    public Guid? ImageRightsId { get; set; }
    public string? Source { get; set; }
    public string? SourceUrl { get; set; }

    /// <summary>Créateur, séparé de la licence et du crédit.</summary>
    public string? Creator { get; set; }
    public string? CreditLine { get; set; }
    public string? LicenseName { get; set; }
    public string? LicenseUrl { get; set; }
    /// <summary>
    /// Defaults to false until the rights are known.
    /// </summary>
    public bool CommercialUseAllowed { get; set; }
    public bool RequiresAttribution { get; set; }

    /// <summary>Image propre de l'utilisateur.</summary>
    public bool IsUserOwned { get; set; }

    /// <summary>
    /// Defaults to the creation time in UTC.
    /// </summary>
    public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;
}
