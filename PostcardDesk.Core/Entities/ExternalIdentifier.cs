/*
 * Entity pairing a scheme name with a value, optionally with a link, and attaching it to one
 * PostcardType through a required foreign key.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Identifiant externe d'un type, sous forme schéma-valeur.</summary>
public class ExternalIdentifier
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid PostcardTypeId { get; set; }
    public PostcardType PostcardType { get; set; } = null!;

    public string Scheme { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string? Url { get; set; }
}
