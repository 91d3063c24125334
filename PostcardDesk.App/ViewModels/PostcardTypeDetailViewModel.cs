/*
 * Loads one postcard type by its id from the catalogue and turns it into display-ready text, image
 * and ownership properties for a detail view. Loading starts from the constructor without being
 * awaited, so the view first sees IsLoading, and then either NotFound or the filled properties.
 * The commands all work on the same id: they add a collection item, mark the type as wanted, move
 * to the edit or catalogue view, open the image source, or export a PDF. The PDF export also needs
 * the PostcardType kept by a successful load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Pdf;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Detailansicht eines Kartentyps: vollständige Metadaten, Bild und die
/// Sammlungsbesitze dieses Typs.
/// </summary>
public partial class PostcardTypeDetailViewModel : ViewModelBase
{
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IWishlistService _wishlist;
    private readonly ICollectionService _collection;
    private readonly IPostcardPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Set only when the catalogue returns the type, so ExportPdf does nothing until the load has
    /// succeeded.
    /// </summary>
    private PostcardType? _type;

    /// <summary>
    /// Starts as true so the view shows the loading state before the constructor-started load has
    /// returned anything.
    /// </summary>
    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private bool _notFound;
    [ObservableProperty] private string _breadcrumb = L.T("NavCatalogue");
    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _publisher = "—";
    [ObservableProperty] private string _place = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _series = "—";
    [ObservableProperty] private string _reference = "—";
    [ObservableProperty] private string _backType = "—";
    [ObservableProperty] private string _format = "—";
    [ObservableProperty] private string _technique = "—";
    [ObservableProperty] private string _color = "—";
    [ObservableProperty] private string _printedCaption = "—";
    [ObservableProperty] private string? _description;
    [ObservableProperty] private bool _hasDescription;
    [ObservableProperty] private string? _frontImagePath;
    [ObservableProperty] private string? _backImagePath;
    [ObservableProperty] private bool _hasImage;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private string? _imageLicense;
    [ObservableProperty] private string? _imageCredit;
    [ObservableProperty] private string? _imageSource;
    [ObservableProperty] private bool _isOwned;
    [ObservableProperty] private string _ownedStatus = "";

    public PostcardTypeDetailViewModel(
        Guid id,
        ICatalogueService catalogue,
        IWishlistService wishlist,
        ICollectionService collection,
        IPostcardPdfGenerator pdf,
        DialogService dialog,
        IServiceProvider sp,
        NavigationService navigation,
        NotificationService notifications)
    {
        _id = id;
        _catalogue = catalogue;
        _wishlist = wishlist;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _sp = sp;
        _navigation = navigation;
        _notifications = notifications;
        // The constructor does not wait here, and the properties fill in once the awaited
        // catalogue and collection calls complete.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        IsLoading = true;

        var type = await _catalogue.GetByIdAsync(_id);
        if (type is null)
        {
            NotFound = true;
            IsLoading = false;
            return;
        }

        _type = type;
        Breadcrumb = L.T("NavCatalogue");
        // A blank or whitespace title falls back to the localized default card name.
        Title = string.IsNullOrWhiteSpace(type.Title) ? L.T("CardPostcardDefault") : type.Title;
        // Blank parts are dropped before joining, so publisher "A", no place and date "1905" give
        // "A — 1905", and all three empty give an empty subtitle.
        Subtitle = string.Join(
            " — ",
            new[] { type.Publisher?.Name, type.Place?.Name, type.DateDisplay }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        Publisher = Dash(type.Publisher?.Name);
        Place = Dash(type.Place?.Name);
        Date = Dash(type.DateDisplay);
        Series = Dash(type.Series?.Name);
        // The ?? operator skips only null, so an empty PublisherReference is still chosen over
        // SeriesNumber and then shows as a dash.
        Reference = Dash(type.PublisherReference ?? type.SeriesNumber);
        BackType = CatalogTerms.BackType(type.BackType);
        Format = Dash(type.FormatName);
        Technique = Dash(CatalogTerms.Technique(type.PrintTechnique));
        Color = Dash(CatalogTerms.ColorMode(type.ColorMode));
        PrintedCaption = Dash(type.PrintedCaption);
        Description = type.DescriptionLocalized;
        HasDescription = !string.IsNullOrWhiteSpace(Description);

        // Prefers an image marked Front and otherwise takes the first image of any face. A type
        // with only a back image therefore shows that image as both front and reverse.
        var front = type.Images.FirstOrDefault(i => i.Face == PostcardFace.Front) ?? type.Images.FirstOrDefault();
        var back = type.Images.FirstOrDefault(i => i.Face == PostcardFace.Back);
        // With no images at all, HasImage stays false and the licence, credit and source
        // properties keep their null defaults.
        if (front is not null)
        {
            FrontImagePath = front.LocalPath;
            HasImage = true;
            ImageLicense = front.LicenseName;
            // The creator name takes precedence, and the credit line is used only when Creator is
            // null.
            ImageCredit = front.Creator ?? front.CreditLine;
            ImageSource = front.Source;
        }

        BackImagePath = back?.LocalPath;
        HasReverse = back is not null;

        // Reads the whole collection and filters it in memory, so every owned copy of this type is
        // counted.
        var owned = (await _collection.GetAllAsync())
            .Where(c => c.PostcardTypeId == _id)
            .ToList();
        IsOwned = owned.Count > 0;
        // A count of 1 picks the singular text, 3 gives the "TypeOwnedMany" text formatted with 3,
        // and 0 gives the not-owned text.
        OwnedStatus = IsOwned
            ? owned.Count == 1 ? L.T("TypeOwnedOne") : L.F("TypeOwnedMany", owned.Count)
            : L.T("TypeNotOwned");

        IsLoading = false;
    }

    /// <summary>
    /// Null, empty and whitespace-only values all show as an em dash, which is the same placeholder
    /// the fields start with.
    /// </summary>
    private static string Dash(string? value) => string.IsNullOrWhiteSpace(value) ? "—" : value;

    [RelayCommand]
    private void Back() => _navigation.Navigate(ActivatorUtilities.CreateInstance<CatalogueViewModel>(_sp));

    [RelayCommand]
    private async Task AddToCollection()
    {
        // Each call creates a new collection item with a suggested inventory number, so pressing
        // it twice adds two copies.
        var item = new CollectionPostcard
        {
            PostcardTypeId = _id,
            InventoryNumber = await _collection.SuggestInventoryNumberAsync(),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };
        await _collection.AddAsync(item);
        _notifications.Notify("✓ " + L.T("CardAddedToCollection"));
        // After saving, the view switches to the collection view model taken from the container.
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    [RelayCommand]
    private async Task AddToFavorites()
    {
        // Only flags the type as wanted and shows a notice, and the view stays where it is.
        await _wishlist.SetWantedAsync(_id, true);
        _notifications.Notify("♥ " + L.T("TypeAddedFavorite"));
    }

    [RelayCommand]
    private void EditType()
    {
        _navigation.Navigate(PostcardTypeEditViewModel.Create(_sp, _id));
    }

    [RelayCommand]
    private void OpenSource()
    {
        if (string.IsNullOrWhiteSpace(ImageSource))
            return;
        // Only absolute http or https addresses are passed to the shell. Any other source text is
        // shown as a notification instead.
        if (!Uri.TryCreate(ImageSource, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            _notifications.Notify(L.F("TypeSource", ImageSource));
            return;
        }
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch
        {
            // A failed launch falls back to the same notification that shows the source text.
            _notifications.Notify(L.F("TypeSource", ImageSource));
        }
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_type is null)
            return;
        // The suggested file name is built from the type title, and a null path means the save
        // dialog was cancelled.
        var path = await _dialog.SaveFileAsync("PostcardDesk_" + _type.Title, "pdf", L.T("DlgPdfDocument"));
        if (path is null)
            return;
        // Image paths are resolved first so that the generator receives the resolved locations.
        await _pdf.GeneratePostcardTypeAsync(ResolveImages(_type), path);
        _notifications.Notify("✓ " + L.T("PdfExported"));
    }

    private static PostcardType ResolveImages(PostcardType t)
    {
        // Changes LocalPath on the loaded type's own images and returns the same object, so _type
        // keeps the resolved paths afterwards. Paths the resolver cannot resolve keep their stored
        // value.
        foreach (var img in t.Images)
        {
            var resolved = ImagePathResolver.Resolve(img.LocalPath);
            if (resolved is not null)
                img.LocalPath = resolved;
        }
        return t;
    }
}
