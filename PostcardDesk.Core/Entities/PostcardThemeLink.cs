namespace PostcardDesk.Core.Entities;

/// <summary>Liaison d'un type à un thème.</summary>
public class PostcardThemeLink
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// One row per type and theme; IsPrimary marks the main one.
    /// </summary>
    public Guid PostcardTypeId { get; set; }
    public PostcardType PostcardType { get; set; } = null!;

    public Guid ThemeId { get; set; }
    public Theme Theme { get; set; } = null!;

    /// <summary>Thème principal du type.</summary>
    public bool IsPrimary { get; set; }
}
