/*
 * Wraps a postcard type as a list row, flattening its publisher, place, date and reference into
 * display strings once at construction and adding selection and wish-list flags the UI can toggle.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.App.ViewModels;

public partial class PostcardTypeListItem : ObservableObject
{
    public Guid Id { get; }
    public string Title { get; }
    public string Publisher { get; }
    public string PlaceAndDate { get; }
    public string Reference { get; }
    public string EraLabel { get; }
    public string? FrontImagePath { get; }
    public string? BackImagePath { get; }
    public string? ImagePath => FrontImagePath;
    public bool HasImage => !string.IsNullOrWhiteSpace(FrontImagePath);
    public bool HasBack => !string.IsNullOrWhiteSpace(BackImagePath);

    [ObservableProperty] private bool _isSelected;

    /// <summary>True when this card is on the user's wish list.</summary>
    [ObservableProperty] private bool _isWanted;

    public PostcardTypeListItem(PostcardType t, string? userFront = null, string? userBack = null, bool wanted = false)
    {
        Id = t.Id;
        // Blank or whitespace titles fall back to the CardPostcardDefault text.
        Title = string.IsNullOrWhiteSpace(t.Title) ? L.T("CardPostcardDefault") : t.Title;
        Publisher = t.Publisher?.Name ?? "";
        // Blank parts are dropped to avoid stray commas: null place with date "1905" gives "1905",
        // and neither gives "".
        PlaceAndDate = string.Join(", ",
            new[] { t.Place?.Name, t.DateDisplay }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // The publisher reference wins over the series number.
        Reference = t.PublisherReference ?? t.SeriesNumber ?? "";
        EraLabel = PostcardDesk.Core.CatalogTerms.EraOrUnknown(t.Era);
        // Assigns the backing field, so construction raises no change notification.
        _isWanted = wanted;

        // Prefer a user-imported pair; fall back to the type's own images.
        FrontImagePath = userFront
                         ?? t.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.LocalPath
                         ?? t.Images.FirstOrDefault()?.LocalPath;
        // Unlike the front, the back has no any-image fallback, so a type with only front images
        // has HasBack false.
        BackImagePath = userBack
                        ?? t.Images.FirstOrDefault(i => i.Face == PostcardFace.Back)?.LocalPath;
    }
}
