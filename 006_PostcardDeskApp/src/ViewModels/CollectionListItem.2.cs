using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Abgeflachte Listenzeile für den Sammlungs-Browser.
/// </summary>
public partial class CollectionListItem : ObservableObject
{
    /// <summary>
    /// True, wenn position empty.
    /// </summary>
    public bool IsEmpty => PositionLabel.Length == 0;

    /// <summary>
    /// Die PostcardDeskPro-Postkarten-Typ. Null, falls unbekannt.
    /// </summary>
    public Guid? PostcardTypeId => Card.PostcardTypeId;

    /// <summary>
    /// True, wenn the catalogue postcard is wanted.
    /// </summary>
    [ObservableProperty]
    private bool _isFavorite;
    /// <summary>
    /// Create card item.
    /// </summary>
    public CollectionListItem(CollectionPostcard card)
    {
        // The type may be null, so every access below goes through ?. before anything is read from
        // it.
        var type = card.PostcardType;

        Card = card;
        Id = card.Id;
        // A card without a catalogue type still gets a readable title. The other fields fall back
        // to "".
        Title = type?.Title ?? L.T("Unbekannt");
        Publisher = type?.Publisher?.Name ?? "";
        Place = CatalogTerms.FormatLocation(type?.Place?.Name, type?.Place?.CountryCode);
        // Prefers the display date text, then the estimated start year as a number (e.g. 1905
        // gives "1905"), then "".
        Year = type?.DateDisplay ?? (type?.EstimatedYearFrom?.ToString()) ?? "";

        var coll = WhereStored(card.StorageLocation);
        var slot = card.StorageSlot ?? "";

        // "Koffer, 3. Reihe, 12" oder nur, was vorhanden ist
        var parts = new[] { coll, slot }.Where(s => !string.IsNullOrWhiteSpace(s));
        // Empty parts are dropped, so a missing slot gives "Koffer" rather than "Koffer · ".
        // IsEmpty is true only when both parts are blank.
        PositionLabel = string.Join(" · ", parts);
    }

    /// <summary>
    /// Die zugrunde liegende Sammlungseintrag.
    /// </summary>
    public CollectionPostcard Card { get; }

    /// <summary>
    /// Die Sammlungseintrags-ID.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Die Titel.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Die Publisher.
    /// </summary>
    public string Publisher { get; }

    /// <summary>
    /// Die Place.
    /// </summary>
    public string Place { get; }

    /// <summary>
    /// Die Year.
    /// </summary>
    public string Year { get; }

    /// <summary>
    /// Die Ablage.
    /// </summary>
    public string StoredAs { get; }

    /// <summary>
    /// Die de position.
    /// </summary>
    public string PositionLabel { get; }

    /// <summary>
    /// Die die Verortung.
    /// </summary>
    public string Location { get; }

    /// <summary>
    /// Die WhereStored.
    /// </summary>
    private string WhereStored(string? collection)
    {
        return L.WhereStored(collection);
    }
}
