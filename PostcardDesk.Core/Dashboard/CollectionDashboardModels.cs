/*
 * Immutable positional records carrying dashboard data with value equality; they hold no logic of
 * their own.
 */
namespace PostcardDesk.Core.Dashboard;

/// <summary>
/// The last three parameters default to null, so callers may leave them out.
/// </summary>
public record FeaturedPostcard(
    Guid Id,
    string Title,
    string Subtitle,
    string Publisher,
    string Place,
    string DateDisplay,
    string Reference,
    string PrintedCaption,
    string Description,
    string FrontImagePath,
    string BackImagePath,
    string? FormatName = null,
    string? TechniqueText = null,
    string? ColorText = null);

public record ThemeProgress(
    Guid ThemeId,
    string Name,
    string NameEn,
    int OwnedTypes,
    int CatalogueTypes);

public record TickerPostcard(
    Guid Id,
    string Title,
    string Place,
    string DateDisplay);

public record OldestPostcardFact(
    Guid Id,
    string Title,
    int Year);

/// <summary>
/// Percent is an int, so it holds only whole numbers.
/// </summary>
public record EraFact(PostcardEra Era, int Count, int Percent);
