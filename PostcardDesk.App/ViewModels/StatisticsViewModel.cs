/*
 * Builds the headline figures and chart series for a statistics page from the whole postcard
 * collection and the catalogue size. The constructor starts LoadAsync without awaiting it.
 * LoadAsync reads every card once, formats counts and euro totals in the current UI culture, and
 * refills five observable collections in place. Grade, publisher and place bars come from a shared
 * helper that keeps the most frequent values and scales each against the top count. The era slices
 * are percentages of all cards, and the yearly spending bars are scaled against the
 * highest-spending year.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Dashboard;
using DeskSuite.Localization;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Attribution for a data source: its name, licence and link.
/// </summary>
public record SourceInfo(string Name, string License, string Url);

/// <summary>
/// Statistics & analysis for the collection: the lightweight chart/tile logic for the
/// "Statistics" page. Aggregates the collection straight off
/// <see cref="ICollectionService"/> and the catalogue size through
/// <see cref="ICatalogueService"/> — no new repository surface, this is display only.
/// </summary>
public partial class StatisticsViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    public StatisticsViewModel(ICollectionService collection, ICatalogueService catalogue,
                               NavigationService navigation, IServiceProvider sp)
    {
        _collection = collection;
        _catalogue = catalogue;
        _navigation = navigation;
        _sp = sp;
        // Fire-and-forget: the constructor returns before any data arrives, so the headline
        // strings start at their "0" defaults and update as the awaited calls finish. A failure
        // is shown as a toast.
        Observe(LoadAsync(), sp.GetRequiredService<NotificationService>());
    }

    /// <summary>
    /// Read at each use, so every number is formatted in whatever culture is current at that
    /// moment.
    /// </summary>
    private static System.Globalization.CultureInfo UiCulture =>
        DeskSuite.Localization.Localizer.Current.Culture;
    // ---- Headline numbers ------------------------------------------------
    [ObservableProperty] private bool _isEmpty = true;
    /// <summary>
    /// Headline values are held as preformatted strings, so the "0" and "0 €" defaults stay visible
    /// until LoadAsync assigns them.
    /// </summary>
    [ObservableProperty] private string _collectionCount = "0";
    [ObservableProperty] private string _purchaseTotal = "0 €";
    [ObservableProperty] private string _estimatedTotal = "0 €";
    [ObservableProperty] private string _catalogueCount = "0";
    [ObservableProperty] private string _publisherCount = "0";
    [ObservableProperty] private string _placeCount = "0";

    // ---- Chart series ----------------------------------------------------
    public ObservableCollection<PeriodSlice> ByPeriod { get; } = new();
    public ObservableCollection<StatBar> ByGrade { get; } = new();
    public ObservableCollection<StatBar> ByPlace { get; } = new();
    public ObservableCollection<StatBar> TopAuthorities { get; } = new();
    public ObservableCollection<StatBar> ExpensesByYear { get; } = new();

    // ---- Loading ---------------------------------------------------------
    private async Task LoadAsync()
    {
        // Every figure below is derived from this one list.
        var cards = await _collection.GetAllAsync();

        // If this or the previous call throws, LoadAsync stops here and all headline properties
        // keep their defaults.
        CatalogueCount = (await _catalogue.CountAsync()).ToString("N0", UiCulture);

        IsEmpty = cards.Count == 0;
        CollectionCount = cards.Count.ToString("N0", UiCulture);
        // Missing prices count as zero: prices 12, null and 3 give "15 €" with N0 formatting.
        PurchaseTotal = cards.Sum(c => c.PurchasePrice ?? 0m).ToString("N0", UiCulture) + " €";
        EstimatedTotal = cards.Sum(c => c.EstimatedValue ?? 0m).ToString("N0", UiCulture) + " €";

        // Null and whitespace names are dropped, but duplicates are kept so the same list feeds
        // both the distinct count and the frequency bars.
        var pubs  = cards.Select(c => c.PostcardType?.Publisher?.Name).Where(NotEmpty).ToList();
        var places = cards.Select(c => c.PostcardType?.Place?.Name).Where(NotEmpty).ToList();
        PublisherCount = pubs.Distinct().Count().ToString("N0", UiCulture);
        PlaceCount = places.Distinct().Count().ToString("N0", UiCulture);

        // Each bar series shows at most six entries, the most frequent first.
        Fill(TopAuthorities, Bars(pubs, 6));
        Fill(ByGrade, Bars(cards.Select(c => CatalogTerms.GradeOrUnrated(c.OverallGrade)).Where(NotEmpty), 6));
        Fill(ByPlace, Bars(places, 6));

        // Cards with no type or no era fall into the Unknown group, so every card lands in exactly
        // one slice.
        var times = cards
            .GroupBy(c => c.PostcardType?.Era ?? PostcardEra.Unknown)
            .Select(g => (Era: g.Key, Count: g.Count()))
            .OrderByDescending(x => x.Count)
            .ToList();
        // Equals the number of cards, so a slice's percent is its share of the collection: 3 of 8
        // cards gives 37.5.
        var timeTotal = times.Sum(x => x.Count);
        ByPeriod.Clear();
        foreach (var t in times)
            ByPeriod.Add(new PeriodSlice(
                t.Era == PostcardEra.Unknown ? L.T("TermUnknown") : CatalogTerms.Era(t.Era),
                t.Count,
                timeTotal == 0 ? 0 : Math.Round(100.0 * t.Count / timeTotal, 1),
                EraColors.TryGetValue(t.Era, out var hex) ? hex : EraColors[PostcardEra.Unknown]));

        // Only cards with a purchase date count towards spending per year. A dated card with no
        // purchase price counts as 0, the same ?? 0m fallback used for the totals.
        var byYear = cards.Where(c => c.PurchaseDate.HasValue)
                          .GroupBy(c => c.PurchaseDate!.Value.Year)
                          .Select(g => (Year: g.Key, Spend: g.Sum(c => c.PurchasePrice ?? 0m)))
                          .OrderBy(x => x.Year)
                          .ToList();
        // The largest yearly spend becomes the 100% bar width.
        var maxSpend = byYear.Count > 0 ? byYear.Max(x => x.Spend) : 0m;
        ExpensesByYear.Clear();
        foreach (var y in byYear)
            ExpensesByYear.Add(new StatBar(y.Year.ToString(), y.Spend.ToString("N0", UiCulture) + " €",
                                           maxSpend == 0 ? 0 : (double)(100m * y.Spend / maxSpend)));
    }

    /// <summary>
    /// Values are grouped by exact string, so names that differ only in case become separate bars.
    /// OrderByDescending is stable, so tied counts keep the order in which they first appear.
    /// </summary>
    private static List<StatBar> Bars(IEnumerable<string> values, int take)
    {
        var counted = values.GroupBy(v => v)
                            .Select(g => (Key: g.Key, Count: g.Count()))
                            .OrderByDescending(x => x.Count)
                            .Take(take)
                            .ToList();
        // Every group has at least one item, so max is never 0. Counts of 5 and 2 give widths 100
        // and 40.
        var max = counted.Count > 0 ? counted.Max(x => x.Count) : 1;
        return counted.Select(g => new StatBar(g.Key, g.Count.ToString(UiCulture),
                                               max == 0 ? 0 : 100.0 * g.Count / max)).ToList();
    }

    /// <summary>
    /// The series properties are get-only, so they are refilled in place and the bound views are
    /// notified of each clear and add.
    /// </summary>
    private static void Fill(ObservableCollection<StatBar> target, List<StatBar> items)
    {
        target.Clear();
        foreach (var i in items) target.Add(i);
    }

    private static bool NotEmpty(string? s) => !string.IsNullOrWhiteSpace(s);

    // Distinct slice colours for the time-period donut.
    private static readonly Dictionary<PostcardEra, string> EraColors = new()
    {
        [PostcardEra.Precursor] = "#2C7FDC",
        [PostcardEra.GoldenAge] = "#86BB78",
        [PostcardEra.Interwar] = "#F16D50",
        [PostcardEra.WWII] = "#67AEF1",
        [PostcardEra.SemiModern] = "#C2A15A",
        [PostcardEra.Modern] = "#9B8BD0",
        [PostcardEra.Unknown] = "#C7CDD6",
    };
}
