/*
 * Entity for one postmark on a copy, every field optional, keeping the typed date and place id
 * beside their raw text.
 */
namespace PostcardDesk.Core.Entities;

/// <summary>Oblitération d'un exemplaire, date et lieu séparés du texte brut.</summary>
public class Postmark
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionPostcardId { get; set; }
    public CollectionPostcard CollectionPostcard { get; set; } = null!;

    public DateOnly? Date { get; set; }
    public string? DateText { get; set; }
    public Guid? PlaceId { get; set; }
    public string? PlaceText { get; set; }
    public string? Text { get; set; }
    /// <summary>
    /// Order ranks the postmarks of the same copy.
    /// </summary>
    public int Order { get; set; }
}
