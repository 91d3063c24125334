/*
 * Drives the dashboard screen. On construction it fetches one statistics snapshot from the
 * dashboard service and formats its counts with the UI culture into string properties. It also
 * keeps both the catalogue and the collection versions of the era and publisher distributions, so
 * the chart can switch views without another query. A featured panel shows either the recent
 * acquisition at a wrapping index or the snapshot's featured record: it is filled at once from the
 * summary item, then completed by an asynchronous lookup that is applied only if that item is
 * still the last one requested. Two ids, one for an owned card and one for a catalogue record,
 * decide where the open, edit and delete commands lead, while other commands navigate, export a
 * PDF or create a backup.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Pdf;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Widgets du tableau de bord, le formatage suit la culture active.
/// </summary>
public partial class DashboardViewModel : ViewModelBase
{
    private readonly IDashboardService _dashboard;
    private readonly IBackupService _backup;
    private readonly ICollectionService _collection;
    private readonly IPostcardPdfGenerator _pdf;
    private readonly NavigationService _navigation;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Used both to resolve whole screens and, through ActivatorUtilities, to build detail view
    /// models that take an id argument.
    /// </summary>
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Catalogue record id behind the featured panel; open and edit use it only when no owned-card
    /// id is set.
    /// </summary>
    private Guid? _featuredId;
    /// <summary>
    /// Owned card id behind the featured panel; it takes priority in open and edit, and it is the
    /// only case in which delete does anything.
    /// </summary>
    private Guid? _featuredCardId;
    /// <summary>
    /// Copied from each snapshot; when true, recent item ids are looked up as catalogue records
    /// through the dashboard service instead of as owned cards.
    /// </summary>
    private bool _basedOnCatalogue;
    /// <summary>
    /// Kept within 0 to count minus one by ShowFeaturedAtAsync; the previous and next commands add
    /// or subtract one and rely on that wrap.
    /// </summary>
    private int _featuredIndex;
    private RecentAcquisition? _featuredItem; // the item last asked for: an older lookup that ends later is dropped

    /// <summary>
    /// Every stat is a pre-formatted string, and the dash stays visible until LoadAsync assigns the
    /// real value.
    /// </summary>
    [ObservableProperty] private string _collectionCount = "—";
    [ObservableProperty] private string _estimatedValue = "—";
    [ObservableProperty] private string _placeCount = "—";
    [ObservableProperty] private string _publisherCount = "—";
    [ObservableProperty] private string _usedCount = "—";

    [ObservableProperty] private string _catalogueCount = "—";
    [ObservableProperty] private string _totalCards = "—";
    [ObservableProperty] private string _countryCount = "—";
    [ObservableProperty] private string _municipalityCount = "—";
    [ObservableProperty] private string _favoriteCount = "—";
    /// <summary>
    /// Starts true, so the empty state is what shows before the first load completes.
    /// </summary>
    [ObservableProperty] private bool _isCollectionEmpty = true;
    [ObservableProperty] private string _widgetsSourceLabel = "";
    /// <summary>
    /// Holds the progress, result or error text of the backup command.
    /// </summary>
    [ObservableProperty] private string _saveStatus = "";

    /// <summary>Vue de la répartition, 0 fiches du catalogue, 1 cartes en collection.</summary>
    [ObservableProperty] private int _distributionScope;

    /// <summary>Vrai dès qu'une carte est possédée, ce qui active les boutons du graphique.</summary>
    [ObservableProperty] private bool _hasCollectionData;

    /// <summary>Total de la vue affiché au centre du graphique.</summary>
    [ObservableProperty] private string _distributionCenterValue = "—";

    /// <summary>Légende du centre, change avec la vue.</summary>
    [ObservableProperty] private string _distributionCenterLabel = L.T("DashCenterRecords");

    /// <summary>Répartitions des deux vues, gardées pour basculer sans relire la base.</summary>
    private IReadOnlyList<PeriodSlice> _eraCatalogue = Array.Empty<PeriodSlice>();
    private IReadOnlyList<PeriodSlice> _eraCollection = Array.Empty<PeriodSlice>();
    private IReadOnlyList<LabeledCount> _topCatalogue = Array.Empty<LabeledCount>();
    private IReadOnlyList<LabeledCount> _topCollection = Array.Empty<LabeledCount>();

    public DashboardViewModel(
        IDashboardService dashboard,
        IBackupService backup,
        ICollectionService collection,
        IPostcardPdfGenerator pdf,
        NavigationService navigation,
        DialogService dialog,
        NotificationService notifications,
        IServiceProvider sp)
    {
        _dashboard = dashboard;
        _backup = backup;
        _collection = collection;
        _pdf = pdf;
        _navigation = navigation;
        _dialog = dialog;
        _notifications = notifications;
        _sp = sp;
        // Loading starts without waiting; the properties keep their "—" placeholders until the
        // statistics arrive, and a failure is shown as a toast.
        Observe(LoadAsync(), _notifications);
    }

    /// <summary>
    /// Read on every access, so numbers follow whatever culture the localizer holds when loading
    /// runs.
    /// </summary>
    private static System.Globalization.CultureInfo UiCulture =>
        DeskSuite.Localization.Localizer.Current.Culture;

    /// <summary>
    /// Runs from the constructor and again after a delete, and each run replaces every property and
    /// list from a fresh snapshot. The count strings and the kept distributions must be set before
    /// ApplyScope, which reads them.
    /// </summary>
    private async Task LoadAsync()
    {
        var s = await _dashboard.GetStatsAsync();
        var ci = UiCulture;
        CollectionCount = s.CollectionCount.ToString("N0", ci);
        // A total of zero or below shows the fixed "0 €"; a positive total is rounded to whole
        // units with the culture's group separators, e.g. 1234.6 under en-US gives "1,235 €".
        EstimatedValue = s.EstimatedValueTotal > 0 ? s.EstimatedValueTotal.ToString("N0", ci) + " €" : "0 €";
        PlaceCount = s.PlaceCount.ToString("N0", ci);
        PublisherCount = s.PublisherCount.ToString("N0", ci);
        UsedCount = s.UsedCount.ToString("N0", ci);

        CatalogueCount = s.CatalogueTypeCount.ToString("N0", ci);
        TotalCards = s.TotalCardCount.ToString("N0", ci);
        CountryCount = s.CountryCount.ToString("N0", ci);
        MunicipalityCount = s.MunicipalityCount.ToString("N0", ci);
        FavoriteCount = s.FavoriteCount.ToString("N0", ci);
        IsCollectionEmpty = s.CollectionCount == 0;
        _basedOnCatalogue = s.BasedOnCatalogue;
        // Empty when the widgets come from owned cards, so the label only appears for
        // catalogue-based figures.
        WidgetsSourceLabel = s.BasedOnCatalogue ? L.T("DashFromCatalogue") : string.Empty;

        // Les deux vues de répartition viennent des mêmes statistiques.
        _eraCatalogue = s.EraDistribution;
        _eraCollection = s.EraDistributionCollection;
        _topCatalogue = s.TopPublishers;
        _topCollection = s.TopPublishersCollection;

        // The collection view is enabled only with at least one owned card and at least one
        // non-empty collection distribution.
        HasCollectionData = s.CollectionCount > 0 &&
                            (s.EraDistributionCollection.Count > 0 || s.TopPublishersCollection.Count > 0);
        if (!HasCollectionData)
        {
            // Falls back to the catalogue view so the chart is never left on a scope that has no
            // data.
            DistributionScope = 0;
        }
        // Called explicitly because setting DistributionScope to the value it already holds raises
        // no change, and the chart would otherwise keep the previous snapshot's lists.
        ApplyScope();

        // The lists are get-only collections bound by the view, so they are cleared and refilled
        // rather than replaced.
        RecentAcquisitions.Clear();
        foreach (var r in s.RecentAcquisitions) RecentAcquisitions.Add(r);
        HasRecentAcquisitions = RecentAcquisitions.Count > 0;

        // Les cartes affichées quand rien n'est possédé.
        DiscoverCards.Clear();
        foreach (var d in s.Showcase) DiscoverCards.Add(d);
        // The discover section appears only when there are no recent acquisitions and the
        // snapshot's showcase is not empty.
        ShowDiscover = !HasRecentAcquisitions && DiscoverCards.Count > 0;
        // Arrows are pointless with one item, since wrapping would land on the same card.
        CanNavigateFeatured = RecentAcquisitions.Count > 1;
        // Recent acquisitions take priority, starting at the first; the snapshot's featured record
        // is only the fallback.
        if (RecentAcquisitions.Count > 0)
        {
            await ShowFeaturedAtAsync(0);
        }
        else if (s.Featured is { } f)
        {
            PopulateFeatured(f);
        }
    }

    public ObservableCollection<PeriodSlice> PeriodDistribution { get; } = new();
    public ObservableCollection<TopAuthorityItem> TopAuthorities { get; } = new();

    public ObservableCollection<RecentAcquisition> RecentAcquisitions { get; } = new();
    public ObservableCollection<RecentAcquisition> DiscoverCards { get; } = new();

    [ObservableProperty] private bool _hasRecentAcquisitions;
    [ObservableProperty] private bool _showDiscover;

    /// <summary>
    /// Affiche la carte à cet index, avec un enroulement en boucle d'une extrémité à l'autre.
    /// </summary>
    private async Task ShowFeaturedAtAsync(int index)
    {
        if (RecentAcquisitions.Count == 0) return;
        var count = RecentAcquisitions.Count;
        // C# % keeps the sign of the dividend, hence the double modulo: with 5 items, -1 gives (-1
        // + 5) % 5 = 4 and 5 gives 0.
        _featuredIndex = ((index % count) + count) % count;
        // One-based for display, e.g. the last of five shows "5 / 5".
        FeaturedPosition = $"{_featuredIndex + 1} / {count}";
        // Marks the matching thumbnail in the recent list as selected.
        SelectedRecentId = RecentAcquisitions[_featuredIndex].CollectionPostcardId;
        await LoadFeaturedFromItemAsync(RecentAcquisitions[_featuredIndex]);
    }

    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    /// <summary>Ouvre le visionneur sur l'image cliquée.</summary>
    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path is ignored and the viewer stays closed.
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    [RelayCommand]
    private Task PreviousFeatured() => ShowFeaturedAtAsync(_featuredIndex - 1);

    [RelayCommand]
    private Task NextFeatured() => ShowFeaturedAtAsync(_featuredIndex + 1);

    /// <summary>Bascule la vue, 0 fiches du catalogue, 1 cartes possédées.</summary>
    [RelayCommand]
    private void SelectDistributionScope(string? scope)
    {
        // Non-numeric input is ignored; any number other than 1, or 1 without collection data,
        // selects the catalogue view.
        if (int.TryParse(scope, out var target))
        {
            DistributionScope = target == 1 && HasCollectionData ? 1 : 0;
        }
    }

    /// <summary>
    /// Generated hook, raised only when the value actually changes.
    /// </summary>
    partial void OnDistributionScopeChanged(int value) => ApplyScope();

    /// <summary>Recharge le graphique et les top auteurs visibles depuis les deux jeux gardés.</summary>
    private void ApplyScope()
    {
        // Re-checks HasCollectionData, so scope 1 without owned data still shows the catalogue
        // sets.
        var collection = DistributionScope == 1 && HasCollectionData;

        var periods = collection ? _eraCollection : _eraCatalogue;
        PeriodDistribution.Clear();
        foreach (var p in periods)
        {
            PeriodDistribution.Add(p);
        }

        var publishers = collection ? _topCollection : _topCatalogue;
        TopAuthorities.Clear();
        // Bars are scaled against the largest count: counts 8, 4 and 2 give widths 100, 50 and 25.
        // With all counts zero the guard yields 0 instead of the NaN that 0/0 would produce in
        // double arithmetic.
        var max = publishers.Count > 0 ? publishers.Max(a => a.Count) : 1;
        foreach (var a in publishers)
        {
            TopAuthorities.Add(new TopAuthorityItem(a.Label, a.Count, max == 0 ? 0 : 100.0 * a.Count / max));
        }

        // Reuses the already formatted count strings, which is why LoadAsync assigns them before
        // calling ApplyScope.
        DistributionCenterValue = collection ? CollectionCount : CatalogueCount;
        DistributionCenterLabel = collection ? L.T("DashCenterCards") : L.T("DashCenterRecords");
    }

    [ObservableProperty] private bool _hasFeatured;
    [ObservableProperty] private string _featuredTitle = "";
    [ObservableProperty] private string _featuredSubtitle = "";
    [ObservableProperty] private string _featuredPublisher = "—";
    [ObservableProperty] private string _featuredPlace = "—";
    [ObservableProperty] private string _featuredDate = "—";
    [ObservableProperty] private string _featuredReference = "—";
    [ObservableProperty] private string? _featuredCaption;
    [ObservableProperty] private string? _featuredDescription;
    [ObservableProperty] private string? _featuredFrontImagePath;
    [ObservableProperty] private string? _featuredBackImagePath;
    [ObservableProperty] private bool _featuredHasReverse;
    [ObservableProperty] private bool _canNavigateFeatured;
    [ObservableProperty] private string _featuredPosition = "";
    [ObservableProperty] private Guid? _selectedRecentId;

    /// <summary>
    /// Fills the panel from a catalogue record and clears the owned-card id, so open and edit
    /// target the record and delete refuses.
    /// </summary>
    private void PopulateFeatured(FeaturedPostcard f)
    {
        HasFeatured = true;
        _featuredId = f.Id;

        // Le clic ouvre une carte du catalogue.
        _featuredCardId = null;
        FeaturedTitle = f.Title;
        FeaturedSubtitle = f.Subtitle;
        FeaturedPublisher = Dash(f.Publisher);
        FeaturedPlace = Dash(f.Place);
        FeaturedDate = Dash(f.DateDisplay);
        FeaturedReference = Dash(f.Reference);
        FeaturedCaption = f.PrintedCaption;
        FeaturedDescription = f.Description;
        FeaturedFrontImagePath = f.FrontImagePath;
        FeaturedBackImagePath = f.BackImagePath;
        // The reverse side is offered only when a non-blank back image path exists.
        FeaturedHasReverse = !string.IsNullOrWhiteSpace(f.BackImagePath);
    }

    /// <summary>
    /// Null, empty or whitespace values show as a dash.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;

    [RelayCommand]
    private void AddPiece()
    {
        // Passes no card or record id, unlike Modifier, which passes one or the other.
        _navigation.Navigate(
            CollectionPostcardEditViewModel.Create(_sp, null, null, null));
    }

    [RelayCommand]
    private void OpenCatalogue()
    {
        _navigation.Navigate(_sp.GetRequiredService<CatalogueViewModel>());
    }

    [RelayCommand]
    private void OpenCollection()
    {
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    [RelayCommand]
    private void OpenWishlist()
    {
        _navigation.Navigate(_sp.GetRequiredService<WishlistViewModel>());
    }

    [RelayCommand]
    private void OpenTrays()
    {
        _navigation.Navigate(_sp.GetRequiredService<TraysViewModel>());
    }

    /// <summary>
    /// Exporte tout ce qu'on possède en un PDF et l'ouvre aussitôt dans le lecteur par défaut.
    /// </summary>
    [RelayCommand]
    private async Task PrintCollection()
    {
        // With no owned cards a notice is shown and the save dialog never opens.
        var cards = await _collection.GetAllAsync();
        if (cards.Count == 0)
        {
            _notifications.Notify(L.T("DashNothingToPrint"));
            return;
        }

        var target = await _dialog.SaveFileAsync("PostcardDesk_collection", "pdf", L.T("DlgPdfDocument"));
        // A null target means the save dialog was cancelled.
        if (target is null) return;

        await _pdf.GenerateCollectionReportAsync(cards, target);
        _notifications.Notify("✓ " + L.T("DashReportDone"));
        // Opened only after generation has finished; an exception from the generator stops the
        // command before the notice.
        OpenFile(target);
    }

    /// <summary>Ouvre un fichier dans l'application associée par le système.</summary>
    private static void OpenFile(string path)
    {
        try
        {
            // UseShellExecute lets the system pick the application associated with the file type
            // instead of starting the path as a program.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch
        {
            // Pas d'application capable de l'ouvrir, rien de plus à faire.
        }
    }

    [RelayCommand]
    private void OpenFeatured()
    {
        // The owned card wins over the catalogue record when both ids are set.
        if (_featuredCardId is { } cardId)
        {
            _navigation.Navigate(
                ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(_sp, cardId));
        }
        else if (_featuredId is { } id)
        {
            _navigation.Navigate(
                ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, id));
        }
    }

    /// <summary>Ouvre la fiche choisie dans les acquisitions.</summary>
    [RelayCommand]
    private Task OpenRecent(RecentAcquisition? item)
    {
        if (item is null) return Task.CompletedTask;
        // An item not found in the list is shown directly, leaving the index and position text
        // unchanged.
        var index = RecentAcquisitions.IndexOf(item);
        if (index < 0)
        {
            return LoadFeaturedFromItemAsync(item);
        }
        return ShowFeaturedAtAsync(index);
    }

    /// <summary>Ouvre directement la fiche d'une carte des cartes à découvrir.</summary>
    [RelayCommand]
    private void OpenDiscover(RecentAcquisition? item)
    {
        if (item is null) return;
        // The item's CollectionPostcardId is passed here as a catalogue record id.
        _navigation.Navigate(
            ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(
                _sp, item.CollectionPostcardId));
    }

    /// <summary>Affiche une acquisition dans la zone principale.</summary>
    private async Task LoadFeaturedFromItemAsync(RecentAcquisition item)
    {
        // Fills the panel at once from the summary item and resets the fields it lacks, so nothing
        // from the previous card lingers while the lookup runs.
        HasFeatured = true;
        _featuredItem = item;
        _featuredId = null;
        // In catalogue mode the item id is not an owned card, so the owned-card id stays empty.
        _featuredCardId = _basedOnCatalogue ? null : item.CollectionPostcardId;
        FeaturedTitle = string.IsNullOrWhiteSpace(item.Title) ? L.T("CardPostcardDefault") : item.Title;
        // Blank parts are skipped: publisher "X", no place and date "1905" give "X — 1905".
        FeaturedSubtitle = string.Join(" — ",
            new[] { item.Publisher, item.Place, item.DateDisplay }.Where(s => !string.IsNullOrWhiteSpace(s)));
        FeaturedPublisher = Dash(item.Publisher);
        FeaturedPlace = Dash(item.Place);
        FeaturedDate = Dash(item.DateDisplay);
        FeaturedReference = "—";
        FeaturedCaption = null;
        FeaturedDescription = null;
        FeaturedFrontImagePath = item.ThumbnailPath;
        FeaturedBackImagePath = null;
        FeaturedHasReverse = false;

        // Le détail complet, images comprises, est chargé ensuite.
        if (_basedOnCatalogue)
        {
            var detailed = await _dashboard.GetFeaturedAsync(item.CollectionPostcardId);
            // If another item was requested while this lookup was awaited, _featuredItem no longer
            // matches and the stale result is dropped.
            if (detailed is not null && _featuredItem == item) PopulateFeatured(detailed);
        }
        else
        {
            var card = await _collection.GetByIdAsync(item.CollectionPostcardId);
            if (card is not null && _featuredItem == item) PopulateFeaturedFromCard(card);
        }
    }

    /// <summary>Met la vue principale à jour depuis une carte possédée.</summary>
    private void PopulateFeaturedFromCard(PostcardDesk.Core.Entities.CollectionPostcard c)
    {
        var t = c.PostcardType;
        HasFeatured = true;
        // Both ids are set here, and the owned-card id takes priority in the commands.
        _featuredId = c.PostcardTypeId;
        _featuredCardId = c.Id;
        FeaturedTitle = t?.Title ?? L.T("CardMine");
        FeaturedSubtitle = string.Join(" — ",
            new[] { t?.Publisher?.Name, t?.Place?.Name, t?.DateDisplay }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        FeaturedPublisher = Dash(t?.Publisher?.Name);
        FeaturedPlace = Dash(t?.Place?.Name);
        FeaturedDate = Dash(t?.DateDisplay);
        FeaturedReference = Dash(t?.PublisherReference);
        FeaturedCaption = t?.PrintedCaption;
        FeaturedDescription = t?.DescriptionLocalized;

        // For the front, an owned front image comes first, then any owned image.
        var ownedFront = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == Core.PostcardFace.Front)
                         ?? c.Images.FirstOrDefault(i => i.IsUserOwned);
        var ownedBack = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == Core.PostcardFace.Back);

        // À défaut d'image propre, on retombe sur celles du type de la fiche.
        var catalogFront = t?.Images.FirstOrDefault(i => i.Face == Core.PostcardFace.Front)
                           ?? t?.Images.FirstOrDefault();
        var catalogBack = t?.Images.FirstOrDefault(i => i.Face == Core.PostcardFace.Back);

        // Each side falls back to the catalogue image on its own, so an owned front can show
        // beside a catalogue back.
        FeaturedFrontImagePath = ownedFront?.LocalPath ?? catalogFront?.LocalPath;
        FeaturedBackImagePath = ownedBack?.LocalPath ?? catalogBack?.LocalPath;
        // Set from whether a back image was found at all, not from whether its path is present.
        FeaturedHasReverse = (ownedBack ?? catalogBack) is not null;
    }

    /// <summary>Ouvre la carte en mode édition.</summary>
    [RelayCommand]
    private void Modifier()
    {
        // Edits the owned card if there is one; otherwise it passes the record id in the second
        // slot instead.
        if (_featuredCardId is { } cardId)
        {
            _navigation.Navigate(
                CollectionPostcardEditViewModel.Create(_sp, cardId, null, null));
        }
        else if (_featuredId is { } typeId)
        {
            _navigation.Navigate(
                CollectionPostcardEditViewModel.Create(_sp, null, typeId, null));
        }
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        // Only owned cards can be deleted, and only after confirmation; a full reload then
        // refreshes the stats and the featured panel.
        if (_featuredCardId is { } cardId)
        {
            if (!await _dialog.ConfirmAsync(L.T("EditDeleteTitle"), L.T("EditDeleteMessage"))) return;
            await _collection.DeleteAsync(cardId);
            _notifications.Notify("✓ " + L.T("CardDeleted"));
            await LoadAsync();
        }
        else
        {
            _notifications.Notify(L.T("DashCannotDeleteRecord"));
        }
    }

    [RelayCommand]
    private async Task Backup()
    {
        // Set before the await so the progress text shows while the backup runs.
        SaveStatus = L.T("SettingsBackupInProgress");
        string path;
        // A failure's message goes into SaveStatus instead of propagating out of the command.
        try { path = await _backup.CreateBackupAsync(); }
        catch (Exception ex)
        {
            SaveStatus = L.F("SettingsBackupFailed", ex.Message);
            return;
        }
        // Only the file name of the created backup is shown, not its full path.
        SaveStatus = L.F("DashBackupCreated", Path.GetFileName(path));
    }
}
