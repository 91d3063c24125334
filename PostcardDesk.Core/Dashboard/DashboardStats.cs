/*
 * Immutable records hold the figures for a dashboard: counts, an estimated value total, era and
 * publisher breakdowns, recent and showcase cards, and an optional featured postcard.
 * DashboardStats gathers the other records, and RecentAcquisition adds display helpers that read
 * Localizer.Current.
 */
using System;
using System.Collections.Generic;
using DeskSuite.Localization;

namespace PostcardDesk.Core.Dashboard;

public record DashboardStats
{
    public int CollectionCount { get; init; }
    public int PlaceCount { get; init; }
    public int PublisherCount { get; init; }
    public int UsedCount { get; init; }
    public decimal EstimatedValueTotal { get; init; }
    public int TotalCardCount { get; init; }
    public int CountryCount { get; init; }
    public int MunicipalityCount { get; init; }
    public int FavoriteCount { get; init; }
    public int CatalogueTypeCount { get; init; }
    /// <summary>
    /// The list properties start as empty arrays, so a stats object built without them can still be
    /// enumerated without null checks.
    /// </summary>
    public IReadOnlyList<PeriodSlice> EraDistribution { get; init; } = Array.Empty<PeriodSlice>();
    public IReadOnlyList<LabeledCount> TopPublishers { get; init; } = Array.Empty<LabeledCount>();
    public IReadOnlyList<PeriodSlice> EraDistributionCollection { get; init; } = Array.Empty<PeriodSlice>();
    public IReadOnlyList<LabeledCount> TopPublishersCollection { get; init; } = Array.Empty<LabeledCount>();
    public IReadOnlyList<RecentAcquisition> RecentAcquisitions { get; init; } = Array.Empty<RecentAcquisition>();
    public IReadOnlyList<RecentAcquisition> Showcase { get; init; } = Array.Empty<RecentAcquisition>();
    public bool BasedOnCatalogue { get; init; }
    public FeaturedPostcard? Featured { get; init; }
}

public record LabeledCount(string Label, int Count);

public record PeriodSlice(string Label, int Count, double Percent, string ColorHex);

public record RecentAcquisition(
    Guid CollectionPostcardId,
    string Title,
    string Publisher,
    string Place,
    string DateDisplay,
    DateTime AddedAt,
    string ThumbnailPath,
    DateOnly? PurchaseDate = null)
{
    /// <summary>
    /// Whitespace-only values count as missing, like null or empty ones.
    /// </summary>
    public bool HasPlace => !string.IsNullOrWhiteSpace(Place);
    public bool HasDate => !string.IsNullOrWhiteSpace(DateDisplay);
    /// <summary>
    /// With no purchase date this is an empty string; otherwise the date uses the current culture's
    /// short pattern, so under en-US 2021-03-05 becomes "3/5/2021" inside the "DashBoughtOn"
    /// template.
    /// </summary>
    public string PurchaseText => PurchaseDate is { } d ? Localizer.Current.Format("DashBoughtOn", d.ToString("d", Localizer.Current.Culture)) : "";
}
