namespace PostcardDesk.Core.Search;

/// <summary>The choices the filter panel offers, read from the catalogue.</summary>
public sealed record FilterOptions(
    IReadOnlyList<FilterOption> Publishers,
    IReadOnlyList<FilterOption> Series,
    IReadOnlyList<FilterOption> Creators,
    IReadOnlyList<FilterOption> Themes,
    IReadOnlyList<PlaceOption> Places,
    IReadOnlyList<string> Formats);
