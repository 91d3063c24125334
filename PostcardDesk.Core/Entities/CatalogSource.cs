/*
 * Entity for a reference catalogue: a required Name, empty by default, plus an optional author,
 * link and notes.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Catalogue de référence.</summary>
public class CatalogSource
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Author { get; set; }
    public string? Url { get; set; }
    public string? Notes { get; set; }
}
