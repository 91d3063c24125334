namespace PostcardDesk.Core.Entities;

/// <summary>Type canonique de carte référencé par un identifiant de catalogue, sans quantité.</summary>
public class PostcardType
{
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Catalogue code defaults to empty; nothing here enforces uniqueness.
    /// </summary>
    public string CatalogCode { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;

    /// <summary>Légende imprimée.</summary>
    public string? PrintedCaption { get; set; }

    /// <summary>Description neutre.</summary>
    public string? Description { get; set; }

    /// <summary>Liaisons.</summary>
    public Guid? PublisherId { get; set; }
    public Guid? PrinterId { get; set; }
    public Guid? PhotographerId { get; set; }
    public Guid? IllustratorId { get; set; }
    public Guid? SeriesId { get; set; }
    /// <summary>
    /// Publisher reference and series number are text, allowing codes with letters.
    /// </summary>
    public string? PublisherReference { get; set; }
    public string? SeriesNumber { get; set; }
    public Guid? PlaceId { get; set; }
    public Guid? PrimaryThemeId { get; set; }

    /// <summary>Date technique et affichage, séparés.</summary>
    public int? EstimatedYearFrom { get; set; }
    public int? EstimatedYearTo { get; set; }
    public string? DateDisplay { get; set; }
    public PostcardEra Era { get; set; }
    public PostcardBackType BackType { get; set; }
    public PostcardProductionType ProductionType { get; set; }
    /// <summary>
    /// Print technique is the only nullable enum, so it may stay unknown while the other enums take
    /// their zero value.
    /// </summary>
    public PrintTechnique? PrintTechnique { get; set; }
    public ColorMode ColorMode { get; set; }
    public Orientation Orientation { get; set; }

    /// <summary>Dimensions physiques, en mm.</summary>
    public decimal? WidthMm { get; set; }
    public decimal? HeightMm { get; set; }
    public string? FormatName { get; set; }

    /// <summary>Descriptions du recto et du verso.</summary>
    public string? FrontDescription { get; set; }
    public string? BackDescription { get; set; }
    public string? OriginalLanguage { get; set; }

    /// <summary>Légende imprimée brute, telle que lue, avant normalisation.</summary>
    public string? OriginalPrintedText { get; set; }

    /// <summary>Légende normalisée, sans perte de l'originale.</summary>
    public string? NormalizedPrintedText { get; set; }
    public string? DescriptionFr { get; set; }
    public string? DescriptionEn { get; set; }

    /// <summary>Description affichée selon la langue de l'application : anglais si l'utilisateur l'a choisi et si cette
    /// traduction existe, français sinon, puis la description d'origine pour les entrées antérieures aux champs bilingues.</summary>
    public string? DescriptionLocalized =>
        !string.IsNullOrWhiteSpace(DescriptionEn) && CatalogTerms.English
            ? DescriptionEn
            : DescriptionFr ?? Description;

    public string? Keywords { get; set; }
    public string? Notes { get; set; }

    /// <summary>Drapeaux de disparition et de remplacement.</summary>
    public bool IsTransitional { get; set; }
    public bool IsDeprecated { get; set; }
    /// <summary>
    /// Links to the replacing type; nothing here checks it against IsDeprecated.
    /// </summary>
    public Guid? ReplacedById { get; set; }

    public VerificationStatus VerificationStatus { get; set; }

    public Publisher? Publisher { get; set; }
    public Printer? Printer { get; set; }
    public CreatorPerson? Photographer { get; set; }
    public CreatorPerson? Illustrator { get; set; }
    public PostcardSeries? Series { get; set; }
    public Place? Place { get; set; }
    public Theme? PrimaryTheme { get; set; }

    /// <summary>
    /// ThemeLinks may hold several themes; PrimaryThemeId stands apart from the links.
    /// </summary>
    public List<PostcardThemeLink> ThemeLinks { get; set; } = [];
    public List<PostcardImage> Images { get; set; } = [];
    public List<ExternalIdentifier> ExternalIdentifiers { get; set; } = [];
    public List<CollectionPostcard> Postcards { get; set; } = [];

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
