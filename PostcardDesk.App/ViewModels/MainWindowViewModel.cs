/*
 * Drives the main window: the sidebar menu, the page on display, the search box, toasts, the trial
 * banner, the per-era card counts and the ticker strip. Picking a menu entry resolves a page from
 * the service provider and hands it to the navigation service. Its Navigated event sets
 * CurrentPage, then realigns the menu through _suppressNav so that the menu does not navigate a
 * second time, and refreshes the era counts and the ticker. A language change relabels the menu,
 * re-shows the current menu page and reloads the localized data. Background refreshes are started
 * without awaiting, and their failures are swallowed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Collection;
using DeskSuite.Localization;

namespace PostcardDesk.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, ITickerActions
{
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly IBackupService _backup;
    private readonly ICollectionService _collection;
    private readonly LanguageService _language;
    private readonly Core.Licensing.ILicenseEngine _license;

    public System.Collections.Generic.IReadOnlyList<LanguageInfo> Languages => _language.Available;

    // ⚙ Défaut / langue : choix de la langue encart inférieur de la barre latérale (ticker)
    [ObservableProperty] private LanguageInfo _selectedLanguage;

    private readonly TickerService _ticker;
    private System.Threading.CancellationTokenSource? _tickerCts;
    /// <summary>
    /// Set only inside try/finally blocks around SelectedNav assignments, and read by
    /// OnSelectedNavChanged, so a menu change made from code highlights an entry without resolving
    /// a new page.
    /// </summary>
    private bool _suppressNav; // évite la double navigation lors d'un affichage programmatique (menu)

    [ObservableProperty] private bool _showTicker;
    [ObservableProperty] private bool _isTrial;

    [ObservableProperty] private bool _hasCollectionEras;
    public ObservableCollection<EraCount> CollectionEras { get; } = [];

    [ObservableProperty] private bool   _isToastVisible;
    [ObservableProperty] private string _toastMessage = "";
    private IDisposable? _toastTimer;

    [ObservableProperty] private string _saveStatus = "";
    [ObservableProperty] private NavItem? _selectedNav;
    [ObservableProperty] private IReadOnlyList<TickerItem> _tickerItems = [];
  
    /// <summary>
    /// Stays null! until the navigation service first raises Navigated; the constructor asks for
    /// the home page by setting SelectedNav.
    /// </summary>
    [ObservableProperty] private ViewModelBase _currentPage = null!;
    [ObservableProperty] private string _trialText = "";
    /// <summary>
    /// Each key must match a case in Resolve and in KeepMenuInStep; the lookups that use First
    /// throw if a key they name is missing here.
    /// </summary>
    public ObservableCollection<NavItem> NavItems { get; } =
    [
        new NavItem("home",       "NavHome",        "IconHome"),
        new NavItem("collection", "NavCollection",  "IconCollection"),
        new NavItem("catalogue",  "NavCatalogue",   "IconCatalogue"),
        new NavItem("favorites",  "NavFavorites",   "IconHeart"),
        new NavItem("identify",   "NavIdentify",    "IconIdentify"),
        new NavItem("trays",      "NavTrays",       "IconTrays"),
        new NavItem("stats",      "NavStats",       "IconStats"),
        new NavItem("exchanges",  "NavExchanges",   "IconExchanges"),
        new NavItem("importexport", "NavImportExport", "IconImportExport"),
        new NavItem("settings",   "NavSettings",    "IconSettings"),
    ];

    [ObservableProperty] private string _searchText = "";

    public ObservableCollection<string> SearchSuggestions { get; } = [];

    public MainWindowViewModel(
        IServiceProvider sp,
        NavigationService navigation,
        Core.Backup.IBackupService backup,
        NotificationService notifications,
        ICollectionService collection,
        LanguageService language,
        Core.Licensing.ILicenseEngine license,
        TickerService ticker)
    {
        // Barre d'info : visibilité limitée à cette fenêtre (proxy vers TickerService)
        _ticker = ticker; _showTicker = ticker.Visible;
        // ShowTicker is set before the refresh because RefreshTickerAsync returns at once while
        // the strip is hidden, so showing it again fetches fresh items.
        _ticker.VisibilityChanged += () => { ShowTicker = _ticker.Visible; _ = RefreshTickerAsync(); };
       _sp           = sp;
        _navigation   = navigation;
        _backup       = backup;
        _collection   = collection;
        _language     = language;
        // If the current language code is not in Available, this is null despite the ! operator.
        _selectedLanguage = _language.Available.FirstOrDefault(x => x.Code == _language.Current)!;
        // Every navigation, whatever its source, keeps the menu highlight, the era counts and the
        // ticker in step with the page now shown.
        _navigation.Navigated += (ViewModelBase vm) => { CurrentPage = vm; KeepMenuInStep(vm); _ = RefreshEraCountsAsync(); _ = RefreshTickerAsync(); };
        notifications.Notified += ShowToast;
        _language.Changed += () =>
        {
            foreach (var i in NavItems) i.RaiseLabelChanged();
            RefreshTrial();
            if (SelectedNav is { } nav)
            {
                var page = Resolve(nav.Key);
                // The page is navigated to again only when the shown page has the type this menu
                // entry resolves to, so it can rebuild in the new language; a page reached any
                // other way is left as it is.
                if (page.GetType() == CurrentPage?.GetType()) _navigation.Navigate(page);
            }
            _ = RefreshEraCountsAsync();
            _ = LoadSearchSuggestionsAsync();
            _ = RefreshTickerAsync();
        };
        _license = license;
        _license.StateChanged += (_, _) =>
            Dispatcher.UIThread.Post(RefreshTrial);
        RefreshTrial();
        // Assigning this triggers OnSelectedNavChanged, which navigates to the home page.
        SelectedNav = NavItems[0];
        _ = RefreshEraCountsAsync();
        _ = LoadSearchSuggestionsAsync();
        // No field keeps the timer; it refreshes the ticker every ten minutes for as long as it
        // runs.
        new DispatcherTimer(TimeSpan.FromMinutes(10), DispatcherPriority.Background,
            (_, _) => _ = RefreshTickerAsync()).Start();
    }

  
    private async Task RefreshTickerAsync()
    {
        if (!ShowTicker) return;            // barre masquée : aucune requête ni calcul
        // Any earlier refresh is cancelled first. If A starts and B then starts, A's source is
        // cancelled, so A's items are dropped even when BuildAsync ignores the token, and only B's
        // items are shown.
        _tickerCts?.Cancel();
        var cts = _tickerCts = new System.Threading.CancellationTokenSource();
        try
        {
            var items = await _ticker.BuildAsync(this, cts.Token);
            if (!cts.IsCancellationRequested) TickerItems = items;
        }
       catch { /* silencieux */ }
    }

    [RelayCommand]
    private void HideTicker() => _ticker.Visible = false;   // masque pour cette fenêtre + persiste
  
    // --- ITickerActions : faces cliquables ---
    void ITickerActions.OpenCatalogue(System.Guid? themeId)
    {
        var vm = _sp.GetRequiredService<CatalogueViewModel>();
        // The theme filter is preset before the page is shown, so the catalogue opens already
        // filtered.
        vm.Preset(themeId);
        ShowInMenu("catalogue", vm);
    }
    void ITickerActions.OpenPostcardType(System.Guid id)
        => _navigation.Navigate(ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, id));
    void ITickerActions.OpenCollection()
        => SelectedNav = NavItems.First(n => n.Key == "collection");
    void ITickerActions.BackupNow()
    {
        // The async command reports CanExecute false while a backup is running, so a click on the
        // ticker does not start a second one.
        if (SaveNowCommand.CanExecute(null)) SaveNowCommand.Execute(null);
    }
    // Affiche une page en mettant le menu "en surbrillance" sans déclencher la navigation liée au menu
    private void ShowInMenu(string key, ViewModelBase page)
    {
        // Navigation is suppressed here because Navigate below shows this preset instance. Without
        // it, the menu change would navigate to a fresh catalogue, and the filter would be lost.
        _suppressNav = true;
        try { SelectedNav = NavItems.First(n => n.Key == key); }
        finally { _suppressNav = false; }
        _navigation.Navigate(page);
    }
  
    private void RefreshTrial()
    {
        var s = _license.State;
        IsTrial   = s.Mode == Core.Licensing.LicenseMode.Trial;
        TrialText = IsTrial
            ? L.F("SidebarTrialDaysLeft", s.TrialDaysLeft(DateTime.UtcNow) ?? 0)
            : "";
    }
    [RelayCommand]
    private void BuyLicense()
    {
        var url = _sp.GetRequiredService<Core.Product.IProductConfigProvider>().Get().PurchaseUrl;
        // An empty or blank purchase URL makes the command do nothing.
        if (string.IsNullOrWhiteSpace(url)) return;
        try { System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); }
        catch { }
    }

    /// <summary>Charge la liste du combo de recherche.</summary>
    private async Task LoadSearchSuggestionsAsync()
    {
        try
        {
            var svc = _sp.GetRequiredService<Core.Catalogue.ICatalogueService>();
            var all = await svc.GetSearchSuggestionsAsync();
            // The list is filled in place so that the bound combo sees each change; on failure the
            // previous suggestions stay.
            SearchSuggestions.Clear();
            foreach (var s in all) SearchSuggestions.Add(s);
        }
        catch { }
    }

    // Compte des cartes de la collection par ère
    private async Task RefreshEraCountsAsync()
    {
        try
        {
            var all    = await _collection.GetAllAsync();
            // Cards are grouped by localized label, and cards with no PostcardType count as
            // Unknown. Groups are sorted by count descending, then by label: counts A:5, C:2 and
            // B:5 give B 5, A 5, C 2.
            var groups = all
                .GroupBy(c => EraLabel(c.PostcardType?.Era ?? Core.PostcardEra.Unknown))
                .Select(g => new EraCount(g.Key, g.Count()))
                .OrderByDescending(g => g.Count)
                .ThenBy(g => g.Label)
                .ToList();

            CollectionEras.Clear();
            foreach (var g in groups) CollectionEras.Add(g);
            // Drives whether the era section appears; it is false for an empty collection.
            HasCollectionEras = CollectionEras.Count > 0;
        }
        catch { }
    }

    /// <summary>
    /// Unknown era shows the sidebar's to-identify label; every other era uses the catalogue term.
    /// </summary>
    private static string EraLabel(PostcardEra era)
        => era == PostcardEra.Unknown
            ? L.T("SidebarEraToIdentify")
            : Core.CatalogTerms.Era(era);

    private void ShowToast(string message)
    {
        ToastMessage   = message;
        IsToastVisible = true;
        // A new message stops the earlier toast's timer, so each message shows its full 3.5 seconds.
        _toastTimer?.Dispose();
        _toastTimer = DispatcherTimer.RunOnce(() => IsToastVisible = false, TimeSpan.FromSeconds(3.5));
    }

    [RelayCommand]
    private async Task SaveNow()
    {
        // Shown before the await, so the status reads as in progress while the backup runs.
        SaveStatus = L.T("SettingsBackupInProgress");
        string path;
        try { path = await _backup.CreateBackupAsync(); }
        catch (Exception ex)
        {
            // A failed backup says so, in the status and a toast, rather than staying in progress.
            SaveStatus = L.F("SettingsBackupFailed", ex.Message);
            ShowToast(SaveStatus);
            return;
        }
        // The status and the toast show only the file name of the backup path.
        SaveStatus = L.T("SettingsLastBackup") + " " + Path.GetFileName(path);
        ShowToast("✓ " + L.T("SettingsBackupSaved") + " : " + Path.GetFileName(path));
        _ = RefreshTickerAsync(); // la sauvegarde est un signe vital qui compte pour le temps en sécurité
    }

    [RelayCommand]
    private void Search()
    {
        // On the catalogue page the query is updated in place. From any other page a catalogue is
        // resolved with the query set and then navigated to.
        if (CurrentPage is CatalogueViewModel cat) cat.Query = SearchText;
        else
        {
            var vm = _sp.GetRequiredService<CatalogueViewModel>();
            vm.Query = SearchText;
            _navigation.Navigate(vm);
        }
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        // The toggle works from the theme actually shown, so a window following a dark system
        // theme switches to Light.
        if (Avalonia.Application.Current is not null)
            Avalonia.Application.Current.RequestedThemeVariant =
                Avalonia.Application.Current.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark
                    ? Avalonia.Styling.ThemeVariant.Light
                    : Avalonia.Styling.ThemeVariant.Dark;
    }

    [RelayCommand]
    private void OpenSettings() => SelectedNav = NavItems.First(n => n.Key == "settings");
    [RelayCommand]
    private void AddCard()
        => _navigation.Navigate(CollectionPostcardEditViewModel.Create(_sp));
    [RelayCommand]
    private void OpenCollection() => SelectedNav = NavItems.First(n => n.Key == "collection");

    // Le menu suit la page affichée, quelle que soit la voie (recherche, liens, ajout) ; aucune
    // entrée pour une page hors menu, de sorte qu'un clic sur n'importe quelle entrée navigue.
    private void KeepMenuInStep(ViewModelBase page)
    {
        // This mapping must mirror Resolve. Any page not listed maps to null, which clears the
        // menu selection.
        var key = page switch
        {
            DashboardViewModel => "home", CatalogueViewModel => "catalogue", IdentifyViewModel => "identify",
            CollectionViewModel => "collection", WishlistViewModel => "favorites", ImportExportViewModel => "importexport",
            StatisticsViewModel => "stats", SettingsViewModel => "settings", TraysViewModel => "trays",
            ExchangesViewModel => "exchanges", _ => null,
        };
        // When the highlight is already right, nothing is reassigned.
        if (SelectedNav?.Key == key) return;
        _suppressNav = true;
        try { SelectedNav = NavItems.FirstOrDefault(n => n.Key == key); }
        finally { _suppressNav = false; }
    }

    /// <summary>
    /// An unknown key yields a PlaceholderViewModel instead of throwing.
    /// </summary>
    private ViewModelBase Resolve(string key) => key switch
    {
        "home"         => _sp.GetRequiredService<DashboardViewModel>(),
        "catalogue"    => _sp.GetRequiredService<CatalogueViewModel>(),
        "identify"     => _sp.GetRequiredService<IdentifyViewModel>(),
        "collection"   => _sp.GetRequiredService<CollectionViewModel>(),
        "favorites"    => _sp.GetRequiredService<WishlistViewModel>(),
        "importexport" => _sp.GetRequiredService<ImportExportViewModel>(),
        "stats"        => _sp.GetRequiredService<StatisticsViewModel>(),
        "settings"     => _sp.GetRequiredService<SettingsViewModel>(),
        "trays"        => _sp.GetRequiredService<TraysViewModel>(),
        "exchanges"    => _sp.GetRequiredService<ExchangesViewModel>(),
        _              => new PlaceholderViewModel(key),
    };

    partial void OnSelectedLanguageChanged(LanguageInfo? value)
    {
        // A null selection leaves the language unchanged.
        if (value is not null) _language.Set(value.Code);
    }
    partial void OnSelectedNavChanged(NavItem? value)
    {
        // Null arrives when KeepMenuInStep clears the selection for a page that is not in the
        // menu.
        if (value is null || _suppressNav) return;
        _navigation.Navigate(Resolve(value.Key));
    }

    partial void OnCurrentPageChanged(ViewModelBase value)
    {
        // When a catalogue page is shown, the search box takes on that page's query, for example
        // after the ticker or the search command opened it.
        if (value is CatalogueViewModel cat && SearchText != cat.Query)
            SearchText = cat.Query;
    }

    partial void OnSearchTextChanged(string value)
    {
        // Typing filters a catalogue page that is already shown; on other pages the text waits for
        // the Search command.
        if (CurrentPage is CatalogueViewModel cat) cat.Query = value;
    }
}
