namespace PostcardDesk.Core.Entities;

/// <summary>Personne effective d'un rôle de création d'une carte, photographe ou illustrateur, distincte de l'entreprise qui l'édite ou l'imprime.</summary>
public class CreatorPerson
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Role tells photographer from illustrator; PostcardType picks this entity for either role.
    /// </summary>
    public CreatorRole Role { get; set; }
    public string? Notes { get; set; }
}
