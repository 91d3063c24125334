/*
 * Drives the collection screen. Filter options and storage locations are loaded once; each reload
 * then fills Items from either a filtered query or the whole collection, marks cards whose
 * catalogue type is wanted, and selects the first card. Typed queries are debounced, while filter
 * panel changes reload at once. Selecting a card loads its full record into the Detail*
 * properties, and commands switch faces, zoom, toggle the wanted state, delete, edit, add or open
 * cards. Reloads and detail loads take one semaphore around their reads, and a counter lets only
 * the newest reload publish its results.
 */
using System.Collections.ObjectModel;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;
using PostcardDesk.Core.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;


namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Die Sammlungs-Hauptansicht:
/// Suchleiste + facettierter Filterbereich, Karten-Raster mit Mengenbadge,
/// Detailseite mit Recto/Verso, Zoom, Favorit, Bearbeiten, Hinzufügen und
/// Löschen.
/// </summary>
public partial class CollectionViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IPostcardFilterService _filter;
    private readonly ICatalogueService _catalogue;
    private readonly IStorageService _storage;
    /// <summary>
    /// Resolves the wishlist, dialog and notification services when they are needed, and is passed
    /// on to the view models created for navigation.
    /// </summary>
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    /// <summary>
    /// IsEmpty.
    /// </summary>
    [ObservableProperty]
    private bool _isEmpty;

    /// <summary>
    /// SelectedItem.
    /// </summary>
    [ObservableProperty]
    private CollectionListItem? _selectedItem;

    /// <summary>
    /// HasSelection.
    /// </summary>
    [ObservableProperty]
    private bool _hasSelection;

    /// <summary>
    /// Summary.
    /// </summary>
    [ObservableProperty]
    private string _summary = "";

    /// <summary>
    /// Query.
    /// </summary>
    [ObservableProperty]
    private string _query = "";

    /// <summary>
    /// Filters.
    /// </summary>
    public FilterPanelViewModel Filters { get; } = new(FilterScope.Collection);

    /// <summary>
    /// Items.
    /// </summary>
    public ObservableCollection<CollectionListItem> Items { get; } = new();

    /// <summary>
    /// Title.
    /// </summary>
    [ObservableProperty]
    private string _title = L.T("NavCollection");

    /// <summary>
    /// Create view model.
    /// </summary>
    public CollectionViewModel(
        ICollectionService collection,
        IPostcardFilterService filter,
        ICatalogueService catalogue,
        IStorageService storage,
        IServiceProvider sp,
        NavigationService navigation)
    {
        _collection = collection;
        _filter = filter;
        _catalogue = catalogue;
        _storage = storage;
        _sp = sp;
        _navigation = navigation;

        var notifications = sp.GetRequiredService<NotificationService>();
        // Filter panel changes start a reload directly, without the 180 ms delay that typed
        // queries go through.
        Filters.FilterChanged += () => Observe(ReloadAsync(), notifications);
        // Started without awaiting. The list stays empty until the options and the first reload
        // finish; a failure is shown as a toast.
        Observe(InitAsync(), notifications);
    }

    /// <summary>
    /// Initialize async.
    /// </summary>
    private async Task InitAsync()
    {
        var options = await _catalogue.GetFilterOptionsAsync();
        var locations = (await _storage.GetAllAsync()).Select(l => new LabeledOption(l.Id, l.Name)).ToList();
        // Locations become id/name options and go to the filter panel together with the catalogue
        // options; the first reload runs only after this, so its Build call sees the loaded panel.
        Filters.Load(options, locations);
        await ReloadAsync();
    }

    /// <summary>
    /// Debounces reload.
    /// </summary>
    private int _reloadToken;
    /// <summary>
    /// Holds the source for the pending delay. Each edit cancels the previous one, so typing "a" at
    /// 0 ms and "ab" at 100 ms gives a single reload at about 280 ms, with Query "ab".
    /// </summary>
    private CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Query changed.
    /// </summary>
    partial void OnQueryChanged(string value) => DebouncedReload();

    /// <summary>
    /// Selection changed.
    /// </summary>
    partial void OnSelectedItemChanged(CollectionListItem? value) => _ = LoadDetailAsync(value);

    /// <summary>
    /// Debounced reload.
    /// </summary>
    private async void DebouncedReload()
    {
        _debounceCts?.Cancel();
        var cts = _debounceCts = new CancellationTokenSource();

        try
        {
            await Task.Delay(180, cts.Token);
        }
        catch (TaskCanceledException)
        {
            // A cancelled delay means a newer edit has started its own wait, so this call ends
            // without reloading.
            return;
        }

        // Checks again in case Cancel ran after the delay had completed but before this
        // continuation resumed.
        if (!cts.IsCancellationRequested)
            await ReloadAsync();
    }

    /// <summary>
    /// Reload async.
    /// </summary>
    private async Task ReloadAsync()
    {
        // Each call takes a new number. If reload 3 is still waiting for the gate when reload 4
        // starts, reload 3 sees 3 != 4 and returns before it reads anything.
        var token = ++_reloadToken;
        var filter = Filters.Build(Query);
        // True when there is non-blank query text or any panel filter; this chooses both the
        // service that is queried and the summary text.
        var constrained = !String.IsNullOrWhiteSpace(Query) || filter.HasAnyFilter;

        IReadOnlyList<CollectionPostcard> cards;
        HashSet<Guid> wanted;

        await _dbGate.WaitAsync();
        try
        {
            if (token != _reloadToken) return;

            cards = constrained
                ? await _filter.FilterCollectionAsync(filter)
                : await _collection.GetAllAsync();

            // The wanted ids are read under the same gate hold as the cards, so the favourite
            // flags below belong to this reload.
            wanted = (await _sp.GetRequiredService<IWishlistService>().GetWantedIdsAsync()).ToHashSet();
        }
        finally
        {
            _dbGate.Release();
        }

        // Checked again after the reads, so a slower older reload cannot overwrite the list of a
        // newer one.
        if (token != _reloadToken) return;

        Items.Clear();
        foreach (var card in cards)
            Items.Add(new CollectionListItem(card));

        IsEmpty = Items.Count == 0;
        Summary = constrained
            ? L.F("CollMatching", Items.Count)
            : L.F("CollCount", Items.Count);

        // Merkliste aktualisieren
        _favoriteTypeIds = wanted;
        foreach (var item in Items)
        {
            // Cards without a catalogue type id are never marked as favourites.
            item.IsFavorite = item.PostcardTypeId is { } tid && _favoriteTypeIds.Contains(tid);
        }

        // Setting the first item, or null when the list is empty, raises OnSelectedItemChanged,
        // which loads the detail or clears HasSelection.
        SelectedItem = Items.FirstOrDefault();
    }
    /// <summary>
    /// Wanted catalogue type ids from the last reload; ToggleFavorite adds and removes ids here,
    /// and detail loads read them.
    /// </summary>
    private HashSet<Guid> _favoriteTypeIds = new();
    /// <summary>
    /// Has one slot; ReloadAsync and LoadDetailAsync each hold it only around their service calls.
    /// </summary>
    private readonly SemaphoreSlim _dbGate = new(1, 1);
    /// <summary>
    /// Load detail async.
    /// </summary>
    private async Task LoadDetailAsync(CollectionListItem? item)
    {
        HasSelection = item is not null;
        if (item is null) return;
        DetailShowBack = false;     // immer mit der Bildvorderseite beginnen

        // unter dem Lese-Gate (geteilte Datenbankverbindung)
        CollectionPostcard? card;
        await _dbGate.WaitAsync();
        try
        {
            card = await _collection.GetByIdAsync(item.Id);
        }
        finally
        {
            _dbGate.Release();
        }

        // When the id no longer resolves, the panel is hidden and the other Detail* values keep
        // their previous content.
        if (card is null) { HasSelection = false; return; }

        var type = card.PostcardType;
        // Cards without a catalogue type fall back to the title shown in the list.
        DetailTitle = type?.Title ?? item.Title;
        DetailPublisher = Dash(type?.Publisher?.Name);
        DetailCity = Dash(type?.Place?.Name);
        DetailCountry = CatalogTerms.Country(type?.Place?.CountryCode);
        // Prefers the display text, then the lower estimated year; with no DateDisplay and
        // EstimatedYearFrom 1905 this shows "1905", and with neither it shows a dash.
        DetailYear = Dash(type?.DateDisplay ?? (type?.EstimatedYearFrom?.ToString()));
        DetailFormat = Dash(type?.FormatName);
        DetailGrade = Dash(CatalogTerms.Grade(card.OverallGrade));
        // The card's own notes win; otherwise the type's localized description, then its printed
        // caption, then empty text.
        DetailNotes = String.IsNullOrWhiteSpace(card.Notes)
            ? (type?.DescriptionLocalized ?? type?.PrintedCaption ?? "") : card.Notes;
        DetailIsFavorite = card.PostcardTypeId is { } tid && _favoriteTypeIds.Contains(tid);

        // Search order: the user's own front, then any user-owned image that is not a back, then
        // the type's front, then any type image. A card with only its own back scan, whose type
        // has a front image, shows the type's front.
        var front = card.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)
                    ?? card.Images.FirstOrDefault(i => i.IsUserOwned && i.Face != PostcardFace.Back)
                    ?? type?.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)
                    ?? type?.Images.FirstOrDefault();
        // Has no generic fallback, so DetailHasBack is false when neither the card nor the type
        // has a back image.
        var back = card.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back)
                   ?? type?.Images.FirstOrDefault(i => i.Face == PostcardFace.Back);

        DetailFrontImagePath = front?.LocalPath;
        DetailBackImagePath = back?.LocalPath;
        DetailHasBack = back is not null;

        // Up to three tags are added, each only when its lookup returns non-blank text.
        DetailTags.Clear();
        var theme = CatalogTerms.Theme(type?.PrimaryTheme);
        if (!String.IsNullOrWhiteSpace(theme)) DetailTags.Add(theme);
        var era = CatalogTerms.Era(type?.Era ?? PostcardEra.Unknown);
        if (!String.IsNullOrWhiteSpace(era)) DetailTags.Add(era);
        var color = CatalogTerms.ColorMode(type?.ColorMode ?? ColorMode.Unknown);
        if (!String.IsNullOrWhiteSpace(color)) DetailTags.Add(color);
    }

    // Recto/Verso + Zoom
    [ObservableProperty] private bool _detailShowBack;
    [ObservableProperty] private string? _detailFrontImagePath;
    [ObservableProperty] private string? _detailBackImagePath;
    /// <summary>
    /// When this is false, DetailBackImagePath is null.
    /// </summary>
    [ObservableProperty] private bool _detailHasBack;

    /// <summary>
    /// Show recto.
    /// </summary>
    [RelayCommand]
    private void ShowRecto() => DetailShowBack = false;

    /// <summary>
    /// Show verso.
    /// </summary>
    [RelayCommand]
    private void ShowVerso() => DetailShowBack = true;

    /// <summary>
    /// The zoom overlay holds its own path, so it can show whichever face's path the view passes
    /// in.
    /// </summary>
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    /// <summary>
    /// Show zoom.
    /// </summary>
    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path leaves the overlay closed.
        if (String.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    /// <summary>
    /// Close zoom.
    /// </summary>
    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    // Favorit
    [ObservableProperty] private bool _detailIsFavorite;

    /// <summary>
    /// Toggle favorite.
    /// </summary>
    [RelayCommand]
    private async Task ToggleFavorite(CollectionListItem? card)
    {
        // Only cards linked to a catalogue type can be marked as wanted. A card's own heart passes
        // the card; the preview's heart passes nothing and acts on the selection.
        if ((card ?? SelectedItem) is not { PostcardTypeId: { } tid } item) return;

        // The new value inverts the item's flag, not DetailIsFavorite.
        var newValue = !item.IsFavorite;
        // The wishlist is saved first; if this throws, the local set and the flags stay unchanged.
        await _sp.GetRequiredService<IWishlistService>().SetWantedAsync(tid, newValue);
        // Keeping the set in step lets later detail loads show the new state without a reload.
        if (newValue) _favoriteTypeIds.Add(tid); else _favoriteTypeIds.Remove(tid);

        // The detail heart changes only when the toggled item is the current selection.
        if (item == SelectedItem) DetailIsFavorite = newValue;
        item.IsFavorite = newValue;
    }

    // Detailpanel
    [ObservableProperty] private string _detailTitle = "";
    /// <summary>
    /// Starts as a dash, so the panel shows a placeholder before the first detail load.
    /// </summary>
    [ObservableProperty] private string _detailCountry = "—";
    [ObservableProperty] private string _detailCity = "—";
    [ObservableProperty] private string _detailYear = "—";
    [ObservableProperty] private string _detailPublisher = "—";
    [ObservableProperty] private string _detailGrade = "—";
    [ObservableProperty] private string _detailFormat = "—";
    [ObservableProperty] private string _detailNotes = "";
    public ObservableCollection<string> DetailTags { get; } = new();

    /// <summary>
    /// Delete selected async.
    /// </summary>
    [RelayCommand]
    private async Task DeleteSelected(CollectionListItem? item)
    {
        // A null argument falls back to the selection, so a button on a row and a button on the
        // panel can share this command.
        item ??= SelectedItem;
        if (item is null) return;

        var confirmed = await _sp.GetRequiredService<DialogService>()
            .ConfirmAsync(L.T("CollRemove"), L.T("CollRemoveMessage"));
        // Declining the dialog leaves the collection untouched.
        if (!confirmed) return;

        await _collection.DeleteAsync(item.Id);
        _sp.GetRequiredService<NotificationService>().Notify("✓ " + L.T("CollRemoved"));
        // The reload refreshes the list and the count and selects the first remaining card.
        await ReloadAsync();
    }

    /// <summary>
    /// Edit selected.
    /// </summary>
    [RelayCommand]
    private void EditSelected(CollectionListItem? item)
    {
        // The editor is created by its factory with the existing card's id; Add calls the same
        // factory without an id.
        if ((item ?? SelectedItem) is { } card)
            _navigation.Navigate(CollectionPostcardEditViewModel.Create(_sp, collectionPostcardId: card.Id));
    }

    /// <summary>
    /// Open selected.
    /// </summary>
    [RelayCommand]
    private void OpenSelected()
    {
        // ActivatorUtilities supplies the id as an extra constructor argument and takes the other
        // dependencies from _sp.
        if (SelectedItem is not null)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(_sp, SelectedItem.Id));
    }

    /// <summary>
    /// Dash.
    /// </summary>
    private static string Dash(string? v) => String.IsNullOrWhiteSpace(v) ? "—" : v;

    /// <summary>
    /// Add.
    /// </summary>
    [RelayCommand]
    private void Add() =>
        _navigation.Navigate(CollectionPostcardEditViewModel.Create(_sp));

    /// <summary>
    /// Open.
    /// </summary>
    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        // Unlike Edit and Delete, a null item does not fall back to the selection.
        if (item is null) return;
        _navigation.Navigate(
            ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(_sp, item.Id));
    }
}
