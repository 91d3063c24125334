/*
 * Holds the criteria of a postcard search as an immutable record in which every nullable property
 * stays null until a caller sets it. HasAnyFilter uses record value equality: it copies the filter
 * with Scope and Query reset to their defaults and compares the copy with a new, all-default
 * instance. For example, a filter with only YearFrom = 1900 differs from that instance in one
 * property, so HasAnyFilter is true.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using DeskSuite.Localization;
using PostcardDesk.Core;

namespace PostcardDesk.Core.Search;

public sealed record PostcardFilter
{
    public FilterScope Scope { get; init; }

    public string? Query { get; init; }
    public Guid? CountryId { get; init; }
    public Guid? RegionId { get; init; }
    public Guid? DepartmentId { get; init; }
    public Guid? MunicipalityId { get; init; }
    public Guid? PlaceId { get; init; }

    public PostcardEra? Era { get; init; }
    public int? YearFrom { get; init; }
    public int? YearTo { get; init; }

    public Guid? PublisherId { get; init; }
    public Guid? SeriesId { get; init; }
    public Guid? CreatorId { get; init; }
    public Guid? ThemeId { get; init; }

    public PrintTechnique? PrintTechnique { get; init; }
    public ColorMode? ColorMode { get; init; }
    public Orientation? Orientation { get; init; }
    /// <summary>
    /// An empty string here still counts for HasAnyFilter, because only null matches the default
    /// instance.
    /// </summary>
    public string? FormatName { get; init; }
    public PostcardBackType? BackType { get; init; }
    public PostcardProductionType? ProductionType { get; init; }

    public bool? IsUsed { get; init; }
    public bool? IsWritten { get; init; }
    public bool? HasStamp { get; init; }
    public PostcardGrade? Grade { get; init; }

    public decimal? PriceMin { get; init; }
    public decimal? PriceMax { get; init; }

    public Guid? StorageLocationId { get; init; }
    public bool? IsFavorite { get; init; }
    public bool? IsDuplicate { get; init; }
    public bool? IsForSale { get; init; }
    public bool? IsForTrade { get; init; }
    public bool? IsUnidentified { get; init; }

    /// <summary>True when any criterion but the scope and the query text is set.</summary>
    public bool HasAnyFilter => this with { Scope = default, Query = null } != new PostcardFilter();
}
