namespace PostcardDesk.Core.Entities;

/// <summary>Thème ou catégorie hiérarchique, distinct d'un lieu, chaque entrée pouvant avoir un parent.</summary>
public class Theme
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;

    /// <summary>Thème parent, null pour un thème racine.</summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// Flags themes added by the user, apart from the built-in set.
    /// </summary>
    public bool IsUserDefined { get; set; }
    public string? Notes { get; set; }

    /// <summary>Nom anglais du thème (« Femme » <c>Woman</c>).</summary>
    public string? NameEn { get; set; }

    /// <summary>Nom affiché selon la langue de l'interface.</summary>
    public string NameLocalized => CatalogTerms.Theme(Name, NameEn);

    public Theme? Parent { get; set; }
    public List<Theme> Children { get; set; } = [];
}
