/*
 * Entity naming a card series, optionally tied to a publisher by id only, with no navigation
 * property.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Série de cartes.</summary>
public class PostcardSeries
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Guid? PublisherId { get; set; }
    public string? Notes { get; set; }
}
