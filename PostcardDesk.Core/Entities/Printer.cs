/*
 * Entity naming a printer, with an optional city given only as a place id.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Imprimeur, distinct de l'éditeur.</summary>
public class Printer
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Guid? CityPlaceId { get; set; }
    public string? Notes { get; set; }
}
