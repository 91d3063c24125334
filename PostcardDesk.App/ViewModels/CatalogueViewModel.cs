/*
 * Drives the catalogue screen. At start it loads the filter options, the collection's user images
 * and the wishlist flags, then pages through postcard types either plainly or through the query
 * and filter panel, and turns each type into a list tile. Every database call passes through one
 * semaphore. Each reload also takes a fresh token, so a reload overtaken by a newer one drops its
 * results. After a reload the first tile is previewed in a detail panel, which also serves zoom,
 * wishlist toggling, deletion, the full detail screen and adding a copy to the collection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PostcardDesk.App.ViewModels;

public partial class CatalogueViewModel : ViewModelBase
{
    private readonly ICatalogueService _catalogue;
    private readonly IPostcardFilterService _filter;
    private readonly ICollectionService _collection;
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    /// <summary>
    /// Raised at the start of each ReloadAsync. A run whose captured value no longer matches gives
    /// up, so only the latest reload fills Items and clears IsBusy.
    /// </summary>
    private int _reloadToken;
    /// <summary>
    /// Zero-based page index. Every query, filter, page size or preset change resets it to 0 before
    /// reloading.
    /// </summary>
    private int _page;
    /// <summary>
    /// Row count from the last reload, used for the summary and the page count. DeleteTypeAsync
    /// lowers it by one, never below zero.
    /// </summary>
    private int _total;

    /// <summary>
    /// The fourth entry is a localized label, so CurrentPageSize maps it, like any unlisted string,
    /// to int.MaxValue, which puts every row on one page.
    /// </summary>
    public ObservableCollection<string> PageSizeOptions { get; } = new()
    {
        "25", "50", "100", L.T("CatPageAll")
    };

    /// <summary>Taille de page courante, dérivée du select (coût de rendu inconnu : on pagine).</summary>
    private int CurrentPageSize => SelectedPageSize switch
    {
        "50" => 50,
        "100" => 100,
        "25" => 25,
        _ => int.MaxValue,
    };

    // Images utilisateur par type, pour enrichir les tuiles du catalogue avec
    // les exemplaires possédés en collection.
    private readonly Dictionary<Guid, string> _userFront = new();
    /// <summary>
    /// Both maps are keyed by postcard type id and keep only the first path found for each type.
    /// </summary>
    private readonly Dictionary<Guid, string> _userBack = new();
    /// <summary>
    /// Rebuilt from the wishlist at start and kept in step by ToggleWishlistAsync. Each reload
    /// reads it to set the tile's wanted flag.
    /// </summary>
    private HashSet<Guid> _wantedIds = new();

    // Connexion DB unique : on sérialise les accès DB (sinon « statement aborted »
    // sqlite3_step quand l'utilisateur tape vite ou change de filtre).
    private readonly SemaphoreSlim _dbGate = new(1, 1);

    /// <summary>
    /// Each change goes through OnQueryChanged, which debounces the reload.
    /// </summary>
    [ObservableProperty]
    private string _query = "";

    [ObservableProperty]
    private bool _isListView;

    [ObservableProperty]
    private string _resultSummary = "";

    [ObservableProperty]
    private string _pageInfo = "";

    [ObservableProperty]
    private bool _canPrev;

    [ObservableProperty]
    private bool _canNext;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _selectedPageSize = "25";

    /// <summary>
    /// Its FilterChanged event, wired in the constructor, resets paging and reloads.
    /// </summary>
    public FilterPanelViewModel Filters { get; } = new(FilterScope.Catalogue);

    public ObservableCollection<PostcardTypeListItem> Items { get; } = new();

    // Aperçu (panneau détail)
    [ObservableProperty]
    private bool _detailVisible;

    [ObservableProperty]
    private string _detailTitle = "";

    [ObservableProperty]
    private string _detailSubtitle = "";

    /// <summary>
    /// Detail text fields start as a dash and are filled through Dash, which turns blank values
    /// into that same dash.
    /// </summary>
    [ObservableProperty]
    private string _detailPublisher = "—";

    [ObservableProperty]
    private string _detailPlace = "—";

    [ObservableProperty]
    private string _detailDate = "—";

    [ObservableProperty]
    private string _detailReference = "—";

    /// <summary>
    /// Unlike its neighbours, this stays null when the type has neither a printed caption nor a
    /// localized description.
    /// </summary>
    [ObservableProperty]
    private string? _detailCaption;

    [ObservableProperty]
    private string _detailCountry = "—";

    [ObservableProperty]
    private string _detailFormat = "—";

    public ObservableCollection<string> DetailTags { get; } = new();

    [ObservableProperty]
    private string? _detailFrontImagePath;

    [ObservableProperty]
    private string? _detailBackImagePath;

    [ObservableProperty]
    private bool _detailHasReverse;

    /// <summary>
    /// Set back to the front side every time a new item is previewed.
    /// </summary>
    [ObservableProperty]
    private bool _detailShowBack;

    [ObservableProperty]
    private bool _zoomVisible;

    [ObservableProperty]
    private string? _zoomImagePath;

    /// <summary>
    /// A theme requested before the filter options are loaded waits here until InitAsync applies
    /// it. ApplyPreset clears it after use.
    /// </summary>
    private Guid? _presetTheme;
    private bool _optionsLoaded;
    /// <summary>
    /// Id of the type shown in the detail panel. The open and add commands do nothing while it is
    /// null.
    /// </summary>
    private Guid? _detailId;
    private CancellationTokenSource? _debounceCts;

    public CatalogueViewModel(
        ICatalogueService catalogue,
        IPostcardFilterService filter,
        ICollectionService collection,
        IWishlistService wishlist,
        IServiceProvider sp,
        NavigationService navigation)
    {
        _catalogue = catalogue;
        _filter = filter;
        _collection = collection;
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        Filters.FilterChanged += () =>
        {
            _page = 0;
            _ = ReloadAsync();
        };
        // The constructor returns at once, and startup loading plus the first reload run on this
        // discarded task.
        _ = InitAsync();
    }

    /// <summary>Filtre d'entrée (ex. thème venant de la carte des thèmes) — palette fermée.</summary>
    public void Preset(Guid? themeId)
    {
        _presetTheme = themeId;
        // Before the options exist the theme is only stored. InitAsync applies it, and its own
        // reload then shows the result.
        if (!_optionsLoaded)
        {
            return; // appliqué après InitAsync
        }
        ApplyPreset();
        _page = 0;
        _ = ReloadAsync();
    }

    private void ApplyPreset()
    {
        // SelectTheme runs only when a theme id is set, so passing null just clears any pending
        // preset.
        if (_presetTheme is { } theme)
        {
            Filters.SelectTheme(theme);
        }
        // Cleared so the stored preset is applied once only.
        _presetTheme = null;
    }

    private async Task InitAsync()
    {
        // The start-up reads hold the DB gate too, so a reload asked for meanwhile waits for them.
        await _dbGate.WaitAsync();
        try
        {
            var options = await _catalogue.GetFilterOptionsAsync();
            Filters.Load(options);
            // The flag is set before ApplyPreset, so any Preset call from here on applies its
            // theme directly.
            _optionsLoaded = true;
            ApplyPreset();

            await LoadCollectionOverlaysAsync();
        }
        finally
        {
            _dbGate.Release();
        }
        // The reload runs after the gate is released, because ReloadAsync takes the same gate and
        // SemaphoreSlim is not reentrant.
        await ReloadAsync();
    }

    /// <summary>
    /// Fills the two image maps from every collection copy, then replaces the wanted set. InitAsync
    /// calls it while holding the gate.
    /// </summary>
    private async Task LoadCollectionOverlaysAsync()
    {
        _userFront.Clear();
        _userBack.Clear();

        // Un type peut avoir plusieurs exemplaires en collection : pour le recto on retient
        // la première image utilisateur côté recto, sinon une image utilisateur quelconque ;
        // le verso retient la première image utilisateur côté verso.
        foreach (var card in await _collection.GetAllAsync())
        {
            if (card.PostcardTypeId is not { } typeId)
            {
                continue; // exemplaire sans type : rien à matcher côté catalogue
            }
            // The ContainsKey checks make each side keep the first copy that supplies it. For
            // example, a copy whose only user image is a back image gets that image as its front
            // through the fallback, and as its back too, so both maps point to the same path.
            if (!_userFront.ContainsKey(typeId))
            {
                var front = card.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)
                            ?? card.Images.FirstOrDefault(i => i.IsUserOwned);
                if (front != null)
                {
                    _userFront[typeId] = front.LocalPath;
                }
            }
            if (!_userBack.ContainsKey(typeId))
            {
                var back = card.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back);
                if (back != null)
                {
                    _userBack[typeId] = back.LocalPath;
                }
            }
        }

        // Souhaitées : identifiants des types marqués dans la wishlist.
        var ids = await _wishlist.GetWantedIdsAsync();
        // Stored as a set so the per-tile lookup during reload is a hash check.
        _wantedIds = ids.ToHashSet();
    }

    /// <summary>Recherche au fil de la frappe : on tasse les requêtes rapides (180 ms).</summary>
    partial void OnQueryChanged(string value)
    {
        _page = 0;
        DebouncedReload();
    }

    partial void OnSelectedPageSizeChanged(string value)
    {
        // A page size change reloads at once, without the debounce that typing gets.
        _page = 0;
        _ = ReloadAsync();
    }

    /// <summary>
    /// Each call cancels the previous pending delay, so of several keystrokes within 180 ms only
    /// the last one reaches ReloadAsync.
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
            return;
        }
        // This second check covers a cancel that arrives after the delay has already completed.
        if (!cts.IsCancellationRequested)
        {
            await ReloadAsync();
        }
    }

    private async Task ReloadAsync()
    {
        // The token is taken before any await, so the newest call always holds the highest value.
        var token = ++_reloadToken;
        IsBusy = true;
        try
        {
            // Filter, query and page size are read now, before waiting for the gate, so they
            // reflect the state at the moment the reload was requested.
            var filter = Filters.Build(Query);
            var searching = !string.IsNullOrWhiteSpace(Query);
            var filtering = filter.HasAnyFilter;
            var pageSize = CurrentPageSize;

            // Sérialise l'accès DB (et ignore les résultats dépassés) : on prend le verrou
            // AVANT de lire _reloadToken, pour traiter une paire token+verrou consistante.
            await _dbGate.WaitAsync();
            IReadOnlyList<PostcardType> items;
            try
            {
                // Checked after acquiring the gate: a reload that queued behind a newer one quits
                // without touching the database.
                if (token != _reloadToken)
                {
                    return; // requête dépassée (saisie rapide / changement de filtre)
                }
                // Any query text or active filter goes through the filter service; otherwise plain
                // catalogue paging is used.
                if (searching || filtering)
                {
                    _total = await _filter.CountCatalogueAsync(filter);
                    // The offset is the page index times the page size. For example, page index 2
                    // at size 50 reads 50 rows from offset 100. With the all-rows size, CanNext
                    // stays false, so the index remains 0 and the offset stays 0.
                    items = await _filter.FilterCatalogueAsync(filter, _page * pageSize, pageSize);
                }
                else
                {
                    _total = await _catalogue.CountAsync();
                    items = await _catalogue.GetPageAsync(_page * pageSize, pageSize);
                }
            }
            finally
            {
                _dbGate.Release();
            }

            // Checked again after release, because a newer reload may have started while these
            // queries ran.
            if (token != _reloadToken)
            {
                return;
            }
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(new PostcardTypeListItem(
                    item,
                    _userFront.TryGetValue(item.Id, out var f) ? f : null,
                    _userBack.TryGetValue(item.Id, out var b) ? b : null,
                    _wantedIds.Contains(item.Id)));
            }

            // For example, 120 rows at 50 per page gives ceil(2.4) = 3 pages. Zero rows still
            // gives 1, so PageInfo shows the item count instead.
            var pageCount = Math.Max(1, (int)Math.Ceiling(_total / (double)pageSize));
            // culture pour « 1,234 » (EN) / « 1 234 » (FR) — jamais de séparateur codé en dur
            var shown = _total.ToString("N0", Localizer.Current.Culture);
            // The query takes precedence over filters, which take precedence over the plain total.
            ResultSummary = searching
                ? L.F("CatResultsFor", shown, Query)
                : filtering
                    ? L.F("CatFiltered", shown)
                    : L.F("CatTotal", shown);
            PageInfo = pageCount == 1
                ? L.F("CatShown", Items.Count)
                : L.F("CatPage", _page + 1, pageCount);
            CanPrev = _page > 0;
            // With page index 2 of 3 pages, this gives false and Next is disabled.
            CanNext = _page < pageCount - 1;

            // Aperçu du premier résultat
            if (Items.Count > 0)
            {
                // Runs inside this reload, so IsBusy stays true until the first preview is loaded.
                // The gate is free again here, so SelectAsync can take it itself.
                await SelectAsync(Items[0]);
            }
            else
            {
                DetailVisible = false;
            }
        }
        finally
        {
            // Only the current reload clears IsBusy, so an older run that finishes late does not
            // hide the indicator of a newer one.
            if (token == _reloadToken)
            {
                IsBusy = false;
            }
        }
    }

    [RelayCommand]
    private void ShowGrid() => IsListView = false;

    [RelayCommand]
    private void ShowList() => IsListView = true;

    [RelayCommand]
    private void NextPage()
    {
        // Guarded by the flag computed in the last reload, so paging never runs past the last
        // page.
        if (CanNext)
        {
            _page++;
            _ = ReloadAsync();
        }
    }

    [RelayCommand]
    private void PrevPage()
    {
        if (CanPrev)
        {
            _page--;
            _ = ReloadAsync();
        }
    }

    /// <summary>Aperçu dans le panneau de droite (clic sur une carte) — ne change pas d'écran.</summary>
    public async Task SelectAsync(PostcardTypeListItem item)
    {
        foreach (var x in Items)
        {
            // Reference equality, so exactly the tapped tile instance is marked, even if another
            // tile holds the same type.
            x.IsSelected = ReferenceEquals(x, item);
        }

        PostcardType? detail;
        IReadOnlyList<CollectionPostcard> entries;
        await _dbGate.WaitAsync();
        try
        {
            detail = await _catalogue.GetByIdAsync(item.Id);
            // Collection copies are read only when the type exists, and both reads share one hold
            // of the gate.
            entries = detail is null
                ? Array.Empty<CollectionPostcard>()
                : await _collection.GetAllAsync();
        }
        finally
        {
            _dbGate.Release();
        }
        // If the type is gone, the panel is left showing whatever it showed before.
        if (detail is null)
        {
            return;
        }

        _detailId = detail.Id;
        DetailShowBack = false;
        DetailTitle = string.IsNullOrWhiteSpace(detail.Title) ? L.T("CardPostcardDefault") : detail.Title;
        // Only non-blank parts are joined. For example, a publisher with no place and date "1905"
        // gives "publisher — 1905".
        DetailSubtitle = string.Join(" — ", new[] { detail.Publisher?.Name, detail.Place?.Name, detail.DateDisplay }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        DetailPublisher = Dash(detail.Publisher?.Name);
        DetailPlace = Dash(detail.Place?.Name);
        DetailCountry = CatalogTerms.Country(detail.Place?.CountryCode);
        DetailDate = Dash(detail.DateDisplay);
        // The publisher reference wins; the series number is used only when the reference is null.
        DetailReference = Dash(detail.PublisherReference ?? detail.SeriesNumber);
        DetailFormat = Dash(detail.FormatName);
        DetailCaption = detail.PrintedCaption ?? detail.DescriptionLocalized;

        DetailTags.Clear();
        // Each tag is added only when its catalogue term is non-blank, so the list holds zero to
        // three entries.
        var theme = CatalogTerms.Theme(detail.PrimaryTheme);
        if (!string.IsNullOrWhiteSpace(theme))
        {
            DetailTags.Add(theme);
        }
        var era = CatalogTerms.Era(detail.Era);
        if (!string.IsNullOrWhiteSpace(era))
        {
            DetailTags.Add(era);
        }
        var color = CatalogTerms.ColorMode(detail.ColorMode);
        if (!string.IsNullOrWhiteSpace(color))
        {
            DetailTags.Add(color);
        }

        // The front falls back to the first image of any face; the back has no fallback.
        var front = detail.Images.FirstOrDefault(i => i.Face == PostcardFace.Front) ?? detail.Images.FirstOrDefault();
        var back = detail.Images.FirstOrDefault(i => i.Face == PostcardFace.Back);
        DetailFrontImagePath = front?.LocalPath;
        DetailBackImagePath = back?.LocalPath;
        DetailHasReverse = back is not null;

        // L'exemplaire possédé (images utilisateur) s'affiche en priorité
        var owned = entries.FirstOrDefault(c => c.PostcardTypeId == detail.Id);
        if (owned is not null)
        {
            var ownedFront = owned.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)
                             ?? owned.Images.FirstOrDefault(i => i.IsUserOwned);
            var ownedBack = owned.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back);
            if (ownedFront != null) DetailFrontImagePath = ownedFront.LocalPath;
            // A user back image makes the reverse available even when the catalogue type has none.
            if (ownedBack != null) { DetailBackImagePath = ownedBack.LocalPath; DetailHasReverse = true; }
        }

        DetailVisible = true;
    }

    [RelayCommand]
    private void CloseDetail() => DetailVisible = false;

    [RelayCommand]
    private void ShowRecto() => DetailShowBack = false;

    [RelayCommand]
    private void ShowVerso() => DetailShowBack = true;

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path is ignored, so the zoom never opens empty.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    /// <summary>Bascule « souhaitée » (source wishlist).</summary>
    public async Task ToggleWishlistAsync(PostcardTypeListItem item)
    {
        // Le flag est enregistré, puis la tuile est mise à jour en mémoire.
        var value = !item.IsWanted;
        // The flag is saved before the tile changes, so an exception from the save leaves the tile
        // and the set untouched.
        await _dbGate.WaitAsync();
        try
        {
            await _wishlist.SetWantedAsync(item.Id, value);
        }
        finally
        {
            _dbGate.Release();
        }
        item.IsWanted = value;
        // The set that later reloads build their tiles from follows the flag.
        if (value) _wantedIds.Add(item.Id); else _wantedIds.Remove(item.Id);
    }

    /// <summary>Suppression du type du catalogue, après confirmation.</summary>
    public async Task DeleteTypeAsync(PostcardTypeListItem item)
    {
        // The dialog service is resolved from the container on each call.
        var dialogs = _sp.GetRequiredService<DialogService>();
        if (!await dialogs.ConfirmAsync(L.T("CatDeleteTitle"), L.F("CatDeleteMessage", item.Title)))
        {
            return;
        }

        await _dbGate.WaitAsync();
        try
        {
            await _catalogue.DeleteTypeAsync(item.Id);
        }
        finally
        {
            _dbGate.Release();
        }
        // The tile is removed in place, without a reload.
        Items.Remove(item);
        // The panel is hidden only if it was showing the deleted type.
        if (_detailId == item.Id)
        {
            DetailVisible = false;
        }

        _total = Math.Max(0, _total - 1);
        _sp.GetRequiredService<NotificationService>().Notify("✓ " + L.T("CatDeleted"));
    }

    [RelayCommand]
    private void OpenFullFiche()
    {
        if (_detailId is not { } typeId)
        {
            return;
        }
        // ActivatorUtilities passes typeId as an extra constructor argument and resolves the other
        // parameters from the container.
        var detailVm = ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, typeId);
        _navigation.Navigate(detailVm);
    }

    [RelayCommand]
    private async Task AddDetailToCollection()
    {
        if (_detailId is not { } typeId)
        {
            return;
        }

        // A new copy of the previewed type, with a suggested inventory number and both timestamps
        // set to the current UTC time.
        var entry = new CollectionPostcard
        {
            PostcardTypeId = typeId,
            InventoryNumber = await _collection.SuggestInventoryNumberAsync(),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow,
        };

        await _collection.AddAsync(entry);

        _sp.GetRequiredService<NotificationService>().Notify("✓ " + L.T("CardAddedToCollection"));
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    /// <summary>
    /// Blank or null values display as a dash, matching the detail fields' initial values.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;
}
