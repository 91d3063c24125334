/*
 * Shows one owned postcard from the collection as display-ready text and image paths, and offers
 * commands to zoom images, navigate, export a PDF and delete. The constructor starts LoadAsync,
 * which reads the card once, prefers the owner's custom record over the linked catalogue type
 * field by field, and writes a dash for each blank value. _postcardTypeId is the only loaded value
 * kept for later commands. ExportPdf fetches the card again by _cardId instead of reusing the
 * bound strings. The service provider builds each target view model for navigation.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Pdf;

namespace PostcardDesk.App.ViewModels;

public partial class CollectionPostcardDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Read from the localizer on every access, so formatting uses whatever culture is current when
    /// LoadAsync runs.
    /// </summary>
    static System.Globalization.CultureInfo UiCulture => DeskSuite.Localization.Localizer.Current.Culture;
    private readonly Guid _cardId;
    private readonly ICollectionService _collection;
    private readonly IPostcardPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Set by LoadAsync; it stays null until the card is loaded, or for good when the card has no
    /// linked type, and OpenType then does nothing.
    /// </summary>
    private Guid? _postcardTypeId;

    [ObservableProperty] private string _title = L.T("CardMine");
    [ObservableProperty] private string _subtitle = "";
    /// <summary>
    /// Text fields start as a dash, so the view shows placeholders while loading and when the card
    /// is missing.
    /// </summary>
    [ObservableProperty] private string _inventory = "—";
    [ObservableProperty] private string _publisher = "—";
    [ObservableProperty] private string _place = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _series = "—";
    [ObservableProperty] private string _reference = "—";
    [ObservableProperty] private string _backType = "—";
    [ObservableProperty] private string _circulated = "—";
    [ObservableProperty] private string _grade = "—";
    [ObservableProperty] private string? _frontImagePath;
    [ObservableProperty] private string? _backImagePath;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private string _purchaseText = "—";
    [ObservableProperty] private string _purchaseDateText = "—";
    [ObservableProperty] private string _sellerText = "—";
    [ObservableProperty] private string _estimatedValueText = "—";
    [ObservableProperty] private string _postmarkText = "—";
    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _hasMessage;
    [ObservableProperty] private string? _notes;
    [ObservableProperty] private bool _hasNotes;
    [ObservableProperty] private bool _hasLinkedType;

    // Image zoom overlay
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // Blank paths are ignored, so an empty image slot opens no overlay.
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    /// <summary>
    /// Only hides the overlay; ZoomImagePath keeps its last value until the next ShowZoom.
    /// </summary>
    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    public CollectionPostcardDetailViewModel(Guid cardId, ICollectionService collection, IPostcardPdfGenerator pdf, DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _cardId = cardId; _collection = collection; _pdf = pdf; _dialog = dialog; _navigation = navigation; _notifications = notifications; _sp = sp;
        // The load is started but not awaited, so construction returns at once and the properties
        // fill in when the query finishes.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var c = await _collection.GetByIdAsync(_cardId);
        // A missing card changes only the title; every other field keeps its placeholder.
        if (c is null)
        {
            Title = L.T("CardNotFound");
            return;
        }

        _postcardTypeId = c.PostcardTypeId;

        // Title header: linked type's title if any, else own inventory.
        var heroTypeTitle = c.PostcardType?.Title;
        // A type titled "Harbour" wins; with no type and inventory "A-17" the title is "A-17";
        // with neither, the localized default.
        Title = heroTypeTitle ?? (string.IsNullOrWhiteSpace(c.InventoryNumber) ? L.T("CardMine") : c.InventoryNumber!);

        // The card's own values stand in its custom record, when it has one.
        var own = c.CustomPostcardTypeId is { } customId ? await _collection.GetCustomTypeAsync(customId) : null;

        // Subtitle: besitzer-eigenes Thema gewinnt vor Type-Thema.
        var theme = !string.IsNullOrWhiteSpace(own?.Keywords) ? own.Keywords
                  : (c.PostcardType?.PrimaryTheme is { } t ? CatalogTerms.Theme(t) : null);
        // Drops blank parts and joins the rest with a middle dot, e.g. ("Harbour", "Standard")
        // gives "Harbour · Standard"; all blank gives null.
        static string? JoinPresent(params string?[] parts)
        {
            var present = parts.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            return present.Count == 0 ? null : string.Join(" · ", present);
        }
        // A null from JoinPresent becomes an empty subtitle rather than a dash.
        Subtitle = JoinPresent(theme, c.PostcardType?.FormatName) ?? "";
        HasLinkedType = c.PostcardTypeId != null;

        // Linked type fallback for empty own fields
        var publisher = !string.IsNullOrWhiteSpace(own?.PublisherName) ? own.PublisherName
                      : c.PostcardType?.Publisher?.Name;
        var series = !string.IsNullOrWhiteSpace(own?.SeriesName) ? own.SeriesName
                   : c.PostcardType?.Series?.Name;
        // Falls back to the card's inventory number, so Reference and Inventory can show the same
        // value.
        var reference = !string.IsNullOrWhiteSpace(c.PostcardType?.PublisherReference)
            ? c.PostcardType!.PublisherReference
            : (!string.IsNullOrWhiteSpace(c.InventoryNumber) ? c.InventoryNumber : null);
        // The back type is the linked type's; a card without one has none.
        var backType = c.PostcardType is { } type ? CatalogTerms.BackType(type.BackType) : null;

        Inventory   = Dash(c.InventoryNumber);
        Publisher   = Dash(publisher);
        Place       = Dash(!string.IsNullOrWhiteSpace(own?.PlaceText) ? own.PlaceText : c.PostcardType?.Place?.Name);
        Date        = Dash(!string.IsNullOrWhiteSpace(own?.DateDisplay) ? own.DateDisplay : c.PostcardType?.DateDisplay);
        Series      = Dash(series);
        Reference   = Dash(reference);
        BackType    = Dash(backType);
        // Always yes or no, never a dash, because IsUsed is a plain bool.
        Circulated  = c.IsUsed ? L.T("CommonYes") : L.T("CommonNo");
        Grade       = Dash(CatalogTerms.Grade(c.OverallGrade));

        // The card's own images come first, so in each search below a matching card image beats a
        // matching type image.
        var images = c.Images.Concat(c.PostcardType?.Images ?? [])
                     .ToList();

        // Front image prefers the owner's own front image, then any owner image of either
        // face, then the type's front image; null when none match, which the view must tolerate.
        FrontImagePath = images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)?.LocalPath
                      ?? images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
                      ?? images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.LocalPath;

        // Unlike the front, the back does not fall back to an owner image of the other face.
        BackImagePath  = images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back)?.LocalPath
                      ?? images.FirstOrDefault(i => i.Face == PostcardFace.Back)?.LocalPath;

        // The reverse section appears when any one of the three is present, even without a back
        // image.
        HasReverse = !string.IsNullOrWhiteSpace(BackImagePath)
                  || !string.IsNullOrWhiteSpace(backType)
                  || !string.IsNullOrWhiteSpace(c.MessageTranscription);

        // Prices show with two decimals, e.g. 12.5 as "12.50 €" with the current culture's
        // separators; a missing price shows a dash rather than zero.
        PurchaseText      = c.PurchasePrice is decimal p ? $"{p:N2} €" : "—";
        // The fixed year-month-day pattern ignores the culture's usual date order; a missing date
        // shows a dash.
        PurchaseDateText  = c.PurchaseDate?.ToString("yyyy-MM-dd", UiCulture) ?? "—";
        SellerText        = Dash(c.Seller);
        EstimatedValueText = c.EstimatedValue is decimal v ? $"{v:N2} €" : "—";
        PostmarkText      = Dash(c.PostmarkText);
        // The transcription takes precedence over the back type for the message, so the same back
        // type can appear both as back type and as message.
        Message           = c.MessageTranscription ?? backType;
        HasMessage        = !string.IsNullOrWhiteSpace(Message);
        Notes             = c.Notes;
        HasNotes          = !string.IsNullOrWhiteSpace(c.Notes);
    }

    /// <summary>
    /// Whitespace-only values also count as missing; other values pass through unchanged and
    /// untrimmed.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v!;

    /// <summary>
    /// CollectionViewModel comes from the container, so whether it is a fresh or shared instance
    /// depends on its registration.
    /// </summary>
    [RelayCommand] private void Back() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    [RelayCommand] private void Edit() => _navigation.Navigate(CollectionPostcardEditViewModel.Create(_sp, _cardId));

    [RelayCommand]
    private void OpenType()
    {
        // The type's view model is built with the id as an extra constructor argument alongside
        // the container's services.
        if (_postcardTypeId is { } id)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, id));
    }

    /// <summary>
    /// Re-reads the card so the generator gets the entity rather than the formatted strings; if the
    /// card no longer exists the command ends silently.
    /// </summary>
    [RelayCommand]
    private async Task ExportPdf()
    {
        var card = await _collection.GetByIdAsync(_cardId);
        if (card is null) return;
        // A null inventory number leaves just the prefix as the suggested file name; a null path
        // means the dialog was cancelled and nothing is written.
        var path = await _dialog.SaveFileAsync("PostcardDesk_" + card.InventoryNumber, "pdf", L.T("DlgPdfDocument"));
        if (path is null) return;
        await _pdf.GenerateCollectionPostcardAsync(card, path);
        _notifications.Notify("✓ " + L.T("PdfExported"));
    }

    [RelayCommand]
    private async Task Delete()
    {
        // Nothing is deleted unless the user confirms; afterwards the view returns to the
        // collection list, since this card no longer exists.
        if (!await _dialog.ConfirmAsync(L.T("CommonDelete"), L.T("DetailDeleteMessage"))) return;
        await _collection.DeleteAsync(_cardId);
        _notifications.Notify(L.T("CardDeleted"));
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }
}
