/*
 * Holds the selections of a postcard filter panel and turns them into a PostcardFilter. The UI
 * binds to the option lists and Selected* properties. Every property change goes through
 * OnChanged, which rebuilds the summary and raises FilterChanged. Load, SelectTheme and Reset
 * change many properties in a batch under the _suppress flag, then recompute the summary once.
 * Build maps each text selection back to its catalog value by its position in the matching option
 * list. It drops the collection-only criteria unless Scope is Collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Search;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Filterfelder + Auswahllisten für Archiv und Sammlung: Ort, Zeit,
/// Verlag, Serie, Künstler, Motiv, Format, Technik, Farbe,
/// Ausrichtung, Rückseite, Herstellmethode, Zustand. „Alle“ = kein Filter.
/// </summary>
public partial class FilterPanelViewModel : ObservableObject
{
    /// <summary>
    /// Raised after each single user edit and after Reset. Load and SelectTheme only refresh
    /// HasActiveFilters and ActiveSummary and do not raise it, so a caller that needs new results
    /// must rerun the search itself after those.
    /// </summary>
    public event Action? FilterChanged;

    /// <summary>
    /// Build passes grade, price bounds, storage, the three yes/no states and the five Only flags
    /// only when this is Collection; in any other scope those criteria are null however the fields
    /// are set.
    /// </summary>
    public FilterScope Scope { get; }
    public bool IsCollectionScope => Scope == FilterScope.Collection;

    /// <summary>
    /// Sentinel labels read from L.T on each access. Build, MapTri and Map find a selection by
    /// comparing its text with these values and list entries, so each selection must equal an entry
    /// of its list to count.
    /// </summary>
    private static string Any => L.T("CommonAll");
    private static string AnyEra => L.T("FilterAllEras");
    private static string AnyGrade => L.T("FilterAllGrades");
    private static string AnyTri => L.T("CommonAny");

    /// <summary>
    /// Builds a list with the "none" label at index 0 and label(values[i]) at index i + 1; Map
    /// depends on this offset. For example, values [A, B] give [none, label(A), label(B)].
    /// </summary>
    private static System.Collections.ObjectModel.ObservableCollection<string> Options<T>(
        string none, IReadOnlyList<T> values, Func<T, string> label)
    {
        var list = new System.Collections.ObjectModel.ObservableCollection<string> { none };
        foreach (var v in values)
        {
            list.Add(label(v));
        }

        return list;
    }

    /// <summary>
    /// The catalog-based lists are built once per instance from the static CatalogTerms lists, so
    /// their labels stay as they were when the instance was created.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> EraOptions { get; } =
        Options(AnyEra, CatalogTerms.Eras, CatalogTerms.Era);

    /// <summary>
    /// The id-based lists stay empty until Load runs, which is why Reset checks Count before taking
    /// entry 0.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> PlaceOptions { get; } = [];

    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> PublisherOptions { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> SeriesOptions { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> CreatorOptions { get; } = [];
    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> ThemeOptions { get; } = [];

    /// <summary>
    /// Starts with only the Any entry. Load appends the format names as they are, and Build passes
    /// the selected text itself as FormatName instead of mapping it by index.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> FormatOptions { get; } = [Any];

    public System.Collections.ObjectModel.ObservableCollection<string> TechniqueOptions { get; } =
        Options(Any, CatalogTerms.Techniques, x => CatalogTerms.Technique(x));

    public System.Collections.ObjectModel.ObservableCollection<string> ColorOptions { get; } =
        Options(Any, CatalogTerms.ColorModes, CatalogTerms.ColorMode);

    public System.Collections.ObjectModel.ObservableCollection<string> OrientationOptions { get; } =
        Options(Any, CatalogTerms.Orientations, CatalogTerms.Orientation);

    public System.Collections.ObjectModel.ObservableCollection<string> BackTypeOptions { get; } =
        Options(Any, CatalogTerms.BackTypes, CatalogTerms.BackType);

    public System.Collections.ObjectModel.ObservableCollection<string> ProductionOptions { get; } =
        Options(Any, CatalogTerms.ProductionTypes, CatalogTerms.ProductionType);

    public System.Collections.ObjectModel.ObservableCollection<string> GradeOptions { get; } =
        Options(AnyGrade, CatalogTerms.Grades, CatalogTerms.Grade);

    /// <summary>
    /// MapTri relies on these positions: index 1 means yes and index 2 means no.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string> TriStateOptions { get; } =
        [AnyTri, L.T("CommonYes"), L.T("CommonNo")];

    public System.Collections.ObjectModel.ObservableCollection<LabeledOption> StorageOptions { get; } = [];

    /// <summary>
    /// Each generated property setter calls the matching On…Changed hook further down, which
    /// forwards to OnChanged.
    /// </summary>
    [ObservableProperty] private LabeledOption? _selectedPlace;
    /// <summary>
    /// Text selections start on their sentinel label, so Map returns null for them and they add no
    /// criterion.
    /// </summary>
    [ObservableProperty] private string _selectedEra = AnyEra;
    [ObservableProperty] private string? _yearFromText;
    [ObservableProperty] private string? _yearToText;
    [ObservableProperty] private LabeledOption? _selectedPublisher;
    [ObservableProperty] private LabeledOption? _selectedSeries;
    [ObservableProperty] private LabeledOption? _selectedCreator;
    [ObservableProperty] private LabeledOption? _selectedTheme;
    [ObservableProperty] private string _selectedFormat = Any;
    [ObservableProperty] private string _selectedTechnique = Any;
    [ObservableProperty] private string _selectedColor = Any;
    [ObservableProperty] private string _selectedOrientation = Any;
    [ObservableProperty] private string _selectedBackType = Any;
    [ObservableProperty] private string _selectedProduction = Any;
    [ObservableProperty] private string _selectedGrade = AnyGrade;
    [ObservableProperty] private string? _priceMinText;
    [ObservableProperty] private string? _priceMaxText;
    [ObservableProperty] private LabeledOption? _selectedStorage;
    /// <summary>
    /// The yes/no fields start on AnyTri, which MapTri turns into null, meaning no constraint.
    /// </summary>
    [ObservableProperty] private string _usedState = AnyTri;
    [ObservableProperty] private string _writtenState = AnyTri;
    [ObservableProperty] private string _stampState = AnyTri;
    [ObservableProperty] private bool _onlyFavorites;
    [ObservableProperty] private bool _onlyDuplicates;
    [ObservableProperty] private bool _onlyForSale;
    [ObservableProperty] private bool _onlyForTrade;
    [ObservableProperty] private bool _onlyUnidentified;
    [ObservableProperty] private bool _showMoreFilters;
    /// <summary>
    /// Set only by UpdateActiveState, from the HasAnyFilter value of the filter that Build
    /// produces.
    /// </summary>
    [ObservableProperty] private bool _hasActiveFilters;

    /// <summary>
    /// Klartext-Zusammenfassung der aktiven Filter.
    /// </summary>
    [ObservableProperty] private string _activeSummary = "";

    /// <summary>
    /// While true, OnChanged returns at once, so a batch of property sets runs no per-property
    /// recompute and raises no event. Every place that sets it clears it in a finally block, so an
    /// exception cannot leave the panel muted.
    /// </summary>
    private bool _suppress;

    public FilterPanelViewModel(FilterScope scope)
    {
        Scope = scope;
    }

    /// <summary>
    /// Befüllt die Auswahllisten aus dem tatsächlich vorhandenen Bestand.
    /// </summary>
    public void Load(FilterOptions options, IReadOnlyList<LabeledOption>? storageLocations = null)
    {
        // Clearing and refilling the lists and resetting the selections would otherwise run
        // OnChanged for each property.
        _suppress = true;
        try
        {
            PlaceOptions.Clear();
            // Every id-based list gets its "all" entry at index 0 first, so the resets at the end
            // of this try block can always take entry 0.
            PlaceOptions.Add(LabeledOption.None(L.T("FilterAllPlaces")));
            foreach (var p in options.Places)
            {
                // The indentation encodes the place level at two spaces per level: Country 0,
                // Region 2, Department 4, Municipality 6, any other type 8. UpdateActiveState
                // trims the label again before showing it.
                PlaceOptions.Add(new LabeledOption(p.Id, PlaceIndent(p)));
            }

            Fill(PublisherOptions, options.Publishers, L.T("FilterAllPublishers"));
            Fill(SeriesOptions, options.Series, L.T("FilterAllSeries"));
            Fill(CreatorOptions, options.Creators, L.T("FilterAllCreators"));
            // Für die Anzeige übersetzt — gefiltert wird weiter über die Id
            Fill(ThemeOptions, options.Themes.Select(o => o with { Label = CatalogTerms.Theme(o.Label) }).ToList(), L.T("FilterAllThemes"));

            FormatOptions.Clear();
            FormatOptions.Add(Any);
            foreach (var f in options.Formats)
            {
                FormatOptions.Add(f);
            }

            // With a null argument the old storage entries are kept. The selection below still
            // moves to the first entry, or to null if no storage list was ever loaded.
            if (storageLocations is not null)
            {
                StorageOptions.Clear();
                StorageOptions.Add(LabeledOption.None(L.T("FilterAllStorage")));
                foreach (var s in storageLocations)
                {
                    StorageOptions.Add(s);
                }
            }

            // Only the id-based selections go back to "all". Text selections such as era, format,
            // technique or grade keep their current text.
            SelectedPlace = PlaceOptions[0];
            SelectedPublisher = PublisherOptions[0];
            SelectedSeries = SeriesOptions[0];
            SelectedCreator = CreatorOptions[0];
            SelectedTheme = ThemeOptions[0];
            SelectedStorage = StorageOptions.Count > 0 ? StorageOptions[0] : null;
        }
        finally
        {
            _suppress = false;
        }

        // One recompute after the batch. FilterChanged is not raised here.
        UpdateActiveState();
    }

    /// <summary>
    /// Stellt den Themenfilter direkt auf das Thema mit der angegebenen Id um;
    /// unbekannte Ids werden ignoriert.
    /// </summary>
    public void SelectTheme(Guid themeId)
    {
        // If no entry matches, the method returns before touching _suppress, and the current
        // selection stays.
        var match = ThemeOptions.FirstOrDefault(o => o.Id == themeId);
        if (match is null)
        {
            return;
        }

        _suppress = true;
        try
        {
            SelectedTheme = match;
        }
        finally
        {
            _suppress = false;
        }

        // As with Load, only the summary state is refreshed and FilterChanged is not raised.
        UpdateActiveState();
    }

    /// <summary>
    /// Same layout as Options, but each entry keeps its Id. Build forwards that Id, while the text
    /// is only shown.
    /// </summary>
    private static void Fill(System.Collections.ObjectModel.ObservableCollection<LabeledOption> target,
        IReadOnlyList<FilterOption> src, string noneLabel)
    {
        target.Clear();
        target.Add(LabeledOption.None(noneLabel));
        foreach (var s in src)
        {
            target.Add(new LabeledOption(s.Id, s.Label));
        }
    }

    /// <summary>
    /// Rückt je nach Ortsebene ein (bis zu 5 Ebenen).
    /// </summary>
    private static string PlaceIndent(PlaceOption p) => p.Type switch
    {
        PlaceType.Country => p.Label,
        PlaceType.Region => "  " + p.Label,
        PlaceType.Department => "    " + p.Label,
        PlaceType.Municipality => "      " + p.Label,
        _ => "        " + p.Label
    };

    /// <summary>
    /// Auswahl → bestehender Archiv-Filter, kein neues Konzept
    /// </summary>
    public PostcardFilter Build(string? query = null) => new()
    {
        Scope = Scope,
        Query = string.IsNullOrWhiteSpace(query) ? null : query,
        PlaceId = SelectedPlace?.Id,
        Era = Map(SelectedEra, EraOptions, CatalogTerms.Eras),
        YearFrom = ParseInt(YearFromText),
        YearTo = ParseInt(YearToText),
        PublisherId = SelectedPublisher?.Id,
        SeriesId = SelectedSeries?.Id,
        CreatorId = SelectedCreator?.Id,
        ThemeId = SelectedTheme?.Id,
        FormatName = SelectedFormat == Any ? null : SelectedFormat,
        PrintTechnique = Map(SelectedTechnique, TechniqueOptions, CatalogTerms.Techniques),
        ColorMode = Map(SelectedColor, ColorOptions, CatalogTerms.ColorModes),
        Orientation = Map(SelectedOrientation, OrientationOptions, CatalogTerms.Orientations),
        BackType = Map(SelectedBackType, BackTypeOptions, CatalogTerms.BackTypes),
        ProductionType = Map(SelectedProduction, ProductionOptions, CatalogTerms.ProductionTypes),
        Grade = Scope == FilterScope.Collection
            ? Map(SelectedGrade, GradeOptions, CatalogTerms.Grades) : null,
        PriceMin = Scope == FilterScope.Collection ? ParseDecimal(PriceMinText) : null,
        PriceMax = Scope == FilterScope.Collection ? ParseDecimal(PriceMaxText) : null,
        StorageLocationId = Scope == FilterScope.Collection ? SelectedStorage?.Id : null,
        IsUsed = Scope == FilterScope.Collection ? MapTri(UsedState) : null,
        IsWritten = Scope == FilterScope.Collection ? MapTri(WrittenState) : null,
        HasStamp = Scope == FilterScope.Collection ? MapTri(StampState) : null,
        IsFavorite = Scope == FilterScope.Collection && OnlyFavorites ? true : null,
        IsDuplicate = Scope == FilterScope.Collection && OnlyDuplicates ? true : null,
        IsForSale = Scope == FilterScope.Collection && OnlyForSale ? true : null,
        IsForTrade = Scope == FilterScope.Collection && OnlyForTrade ? true : null,
        IsUnidentified = Scope == FilterScope.Collection && OnlyUnidentified ? true : null
    };

    /// <summary>
    /// The toolkit generates a ResetCommand from this. Unlike Load, it raises FilterChanged once
    /// the whole batch is done. ShowMoreFilters is left as it is.
    /// </summary>
    [RelayCommand]
    private void Reset()
    {
        _suppress = true;
        try
        {
            // Each id-based list may still be empty if Load has not run yet, so an empty list
            // gives a null selection instead of an index error.
            SelectedPlace = PlaceOptions.Count > 0 ? PlaceOptions[0] : null;
            SelectedEra = AnyEra;
            // The chained assignments set every field named, and each setter runs its hook, which
            // returns early while _suppress is set.
            YearFromText = YearToText = null;
            SelectedPublisher = PublisherOptions.Count > 0 ? PublisherOptions[0] : null;
            SelectedSeries = SeriesOptions.Count > 0 ? SeriesOptions[0] : null;
            SelectedCreator = CreatorOptions.Count > 0 ? CreatorOptions[0] : null;
            SelectedTheme = ThemeOptions.Count > 0 ? ThemeOptions[0] : null;
            SelectedFormat = Any;
            SelectedTechnique = Any;
            SelectedColor = Any;
            SelectedOrientation = Any;
            SelectedBackType = Any;
            SelectedProduction = Any;
            SelectedGrade = AnyGrade;
            PriceMinText = PriceMaxText = null;
            SelectedStorage = StorageOptions.Count > 0 ? StorageOptions[0] : null;
            UsedState = WrittenState = StampState = AnyTri;
            OnlyFavorites = OnlyDuplicates = OnlyForSale = OnlyForTrade = OnlyUnidentified = false;
        }
        finally
        {
            _suppress = false;
        }

        UpdateActiveState();
        FilterChanged?.Invoke();
    }

    /// <summary>
    /// ShowMoreFilters has no change hook, so toggling it never rebuilds the filter or raises
    /// FilterChanged.
    /// </summary>
    [RelayCommand]
    private void ToggleMoreFilters() => ShowMoreFilters = !ShowMoreFilters;

    /// <summary>
    /// Each filter field needs such a hook here. A new field without one would not update the
    /// summary or raise FilterChanged when it changes.
    /// </summary>
    partial void OnSelectedPlaceChanged(LabeledOption? value) => OnChanged();
    partial void OnSelectedEraChanged(string value) => OnChanged();
    partial void OnYearFromTextChanged(string? value) => OnChanged();
    partial void OnYearToTextChanged(string? value) => OnChanged();
    partial void OnSelectedPublisherChanged(LabeledOption? value) => OnChanged();
    partial void OnSelectedSeriesChanged(LabeledOption? value) => OnChanged();
    partial void OnSelectedCreatorChanged(LabeledOption? value) => OnChanged();
    partial void OnSelectedThemeChanged(LabeledOption? value) => OnChanged();
    partial void OnSelectedFormatChanged(string value) => OnChanged();
    partial void OnSelectedTechniqueChanged(string value) => OnChanged();
    partial void OnSelectedColorChanged(string value) => OnChanged();
    partial void OnSelectedOrientationChanged(string value) => OnChanged();
    partial void OnSelectedBackTypeChanged(string value) => OnChanged();
    partial void OnSelectedProductionChanged(string value) => OnChanged();
    partial void OnSelectedGradeChanged(string value) => OnChanged();
    partial void OnPriceMinTextChanged(string? value) => OnChanged();
    partial void OnPriceMaxTextChanged(string? value) => OnChanged();
    partial void OnSelectedStorageChanged(LabeledOption? value) => OnChanged();
    partial void OnUsedStateChanged(string value) => OnChanged();
    partial void OnWrittenStateChanged(string value) => OnChanged();
    partial void OnStampStateChanged(string value) => OnChanged();
    partial void OnOnlyFavoritesChanged(bool value) => OnChanged();
    partial void OnOnlyDuplicatesChanged(bool value) => OnChanged();
    partial void OnOnlyForSaleChanged(bool value) => OnChanged();
    partial void OnOnlyForTradeChanged(bool value) => OnChanged();
    partial void OnOnlyUnidentifiedChanged(bool value) => OnChanged();

    /// <summary>
    /// Shared target of all change hooks. Outside a batch it first refreshes HasActiveFilters and
    /// ActiveSummary, then notifies listeners, so they see the updated summary.
    /// </summary>
    private void OnChanged()
    {
        if (_suppress)
        {
            return;
        }

        UpdateActiveState();
        FilterChanged?.Invoke();
    }

    private void UpdateActiveState()
    {
        // Build() is called with no query. Build turns a null or whitespace query into null, so
        // search text never counts as an active filter or appears in the summary.
        var filter = Build();
        HasActiveFilters = filter.HasAnyFilter;

        var parts = new List<string>();
        // Id-based choices count as set when their Id is not null. Trim removes the place
        // indentation added by PlaceIndent.
        if (SelectedPlace?.Id is not null)
        {
            parts.Add(SelectedPlace.Label.Trim());
        }

        // Catalog criteria are checked on the built filter, so a sentinel selection or a text not
        // found in its list adds nothing. The shown text is the selected label.
        if (filter.Era is not null)
        {
            parts.Add(SelectedEra);
        }

        if (filter.YearFrom is not null || filter.YearTo is not null)
        {
            // An open end shows as "…". For example, YearFromText "1900" with an empty YearToText
            // gives "1900–…". Text that ParseInt rejects gives null and adds no bound.
            parts.Add($"{filter.YearFrom?.ToString() ?? "…"}–{filter.YearTo?.ToString() ?? "…"}");
        }

        if (SelectedPublisher?.Id is not null)
        {
            parts.Add(SelectedPublisher.Label);
        }

        if (SelectedSeries?.Id is not null)
        {
            parts.Add(SelectedSeries.Label);
        }

        if (SelectedCreator?.Id is not null)
        {
            parts.Add(SelectedCreator.Label);
        }

        if (SelectedTheme?.Id is not null)
        {
            parts.Add(SelectedTheme.Label);
        }

        if (filter.ProductionType is not null)
        {
            parts.Add(SelectedProduction);
        }

        if (filter.PrintTechnique is not null)
        {
            parts.Add(SelectedTechnique);
        }

        if (filter.ColorMode is not null)
        {
            parts.Add(SelectedColor);
        }

        if (filter.Orientation is not null)
        {
            parts.Add(SelectedOrientation);
        }

        if (filter.BackType is not null)
        {
            parts.Add(SelectedBackType);
        }

        if (filter.FormatName is not null)
        {
            parts.Add(filter.FormatName);
        }

        // Grade, the price bounds, the yes/no states and the Only flags are null in the built
        // filter outside the collection scope, so they never reach the summary there.
        if (filter.Grade is not null)
        {
            parts.Add(SelectedGrade);
        }

        if (filter.PriceMin is not null || filter.PriceMax is not null)
        {
            // The bounds are formatted with the current culture. Under a German culture,
            // PriceMinText "12,50" with no maximum shows as "12,50–… €", because decimal keeps the
            // two decimals it was parsed with.
            parts.Add($"{filter.PriceMin?.ToString() ?? "…"}–{filter.PriceMax?.ToString() ?? "…"} €");
        }

        if (SelectedStorage?.Id is not null)
        {
            parts.Add(SelectedStorage.Label.Trim());
        }

        if (filter.IsUsed is not null)
        {
            parts.Add(filter.IsUsed.Value ? L.T("FilterSumPosted") : L.T("FilterSumNotPosted"));
        }

        if (filter.IsWritten is not null)
        {
            parts.Add(filter.IsWritten.Value ? L.T("FilterSumWritten") : L.T("FilterSumNotWritten"));
        }

        if (filter.HasStamp is not null)
        {
            parts.Add(filter.HasStamp.Value ? L.T("FilterSumStamp") : L.T("FilterSumNoStamp"));
        }

        // The Only flags are built as true or null, never false, so GetValueOrDefault is true only
        // when the flag is set.
        if (filter.IsFavorite.GetValueOrDefault())
        {
            parts.Add(L.T("FilterSumFavorites"));
        }

        if (filter.IsDuplicate.GetValueOrDefault())
        {
            parts.Add(L.T("FilterSumDuplicates"));
        }

        if (filter.IsForSale.GetValueOrDefault())
        {
            parts.Add(L.T("FilterSumForSale"));
        }

        if (filter.IsForTrade.GetValueOrDefault())
        {
            parts.Add(L.T("FilterSumForTrade"));
        }

        if (filter.IsUnidentified.GetValueOrDefault())
        {
            parts.Add(L.T("FilterSumToIdentify"));
        }

        // An empty summary means no active criterion. Otherwise the parts are joined with " · "
        // and put into the localized FilterSummary text.
        ActiveSummary = parts.Count == 0 ? "" : L.F("FilterSummary", string.Join(" · ", parts));
    }

    /// <summary>
    /// Uses the current culture with integer style, so leading and trailing whitespace and a sign
    /// are accepted. For example, " 1900 " gives 1900, while null, empty text or "19a" give null,
    /// meaning no bound.
    /// </summary>
    private static int? ParseInt(string? s) => int.TryParse(s, out var v) ? v : null;

    /// <summary>
    /// The current culture is tried first so that "12,50" parses under a German locale. The
    /// invariant culture is the second try, so "12.50" also works. Group separators are not
    /// accepted, so a dot is never read as one. Text that is null, empty or unparsable gives null,
    /// meaning no bound.
    /// </summary>
    private static decimal? ParseDecimal(string? s) =>
        decimal.TryParse(s, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var v)
        || decimal.TryParse(s, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v) ? v : null;

    /// <summary>
    /// Compares the text with the Yes and No entries of TriStateOptions. Any other value, AnyTri
    /// included, gives null. It is an instance method because it reads that instance list.
    /// </summary>
    private bool? MapTri(string? s) => s == TriStateOptions[1] ? true
        : s == TriStateOptions[2] ? false : null;

    /// <summary>
    /// Index 0 = „Alle“, danach 1:1 derselbe Index wie in der Werteliste.
    /// </summary>
    private static T? Map<T>(string? s, IList<string> options, IReadOnlyList<T> values)
        where T : struct
    {
        // IndexOf gives -1 when the text is not in the list, for example for null or a stale
        // label.
        var i = options.IndexOf(s!);
        // i > 0 rules out both the sentinel at 0 and -1, and the bounds check covers an option
        // list longer than the value list. For example, with TechniqueOptions [Any, t0, t1],
        // selecting t1 gives i = 2 and returns values[1].
        return i is > 0 && i - 1 < values.Count ? values[i - 1] : null;
    }
}
