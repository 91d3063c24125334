/*
 * Reads and edits the postcard catalogue through an Entity Framework Core context. Read methods
 * run no-tracking queries. The count and page methods share the private Apply step, so a total and
 * the pages it counts see the same filter. Lookup lists, filter options and search suggestions
 * each come from their own queries and are sorted before return. Edits load a tracked entity, copy
 * values onto it and save, while image replacement removes a face's old images and adds the new
 * one in a single save.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;
using PostcardDesk.Data;

namespace PostcardDesk.Services.Catalogue;

/// <summary>
/// Every query and write goes through the one injected context, and each query is awaited before
/// the next starts, as an EF Core context does not allow concurrent operations.
/// </summary>
public class CatalogueService : ICatalogueService
{
    private readonly CatalogDbContext _db;

    public CatalogueService(CatalogDbContext db) =>
        _db = db;

    /// <summary>
    /// Applies the filter without includes or ordering; these do not change which rows are counted.
    /// </summary>
    public Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default) =>
        Apply(_db.PostcardTypes.AsNoTracking(), filter).CountAsync(ct);

    /// <summary>
    /// Rows are ordered by title, then EstimatedYearFrom, before Skip and Take, so skip 40, take 20
    /// returns rows 41 to 60 of that order.
    /// </summary>
    public async Task<IReadOnlyList<PostcardType>> GetPageAsync(
        int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default) =>
        await Apply(_db.PostcardTypes.AsNoTracking()
                .Include(t => t.Publisher)
                .Include(t => t.Place)
                .Include(t => t.Images),
                filter)
            .OrderBy(t => t.Title)
            .ThenBy(t => t.EstimatedYearFrom)
            .Skip(skip)
            .Take(take)
            .ToListAsync(ct);

    /// <summary>
    /// Blank names are dropped and Distinct merges rows sharing a name, so two publishers both
    /// named the same appear once.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetPublishersAsync(CancellationToken ct = default) =>
        await _db.Publishers.AsNoTracking()
            .Where(p => p.Name != "")
            .Select(p => p.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync(ct);

    /// <summary>
    /// Same shape as the publisher list: non-blank, distinct, sorted names.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetPlaceNamesAsync(CancellationToken ct = default) =>
        await _db.Places.AsNoTracking()
            .Where(p => p.Name != "")
            .Select(p => p.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<string>> GetSeriesNamesAsync(CancellationToken ct = default) =>
        await _db.Series.AsNoTracking()
            .Where(s => s.Name != "")
            .Select(s => s.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<string>> GetThemeNamesAsync(CancellationToken ct = default) =>
        await _db.Themes.AsNoTracking()
            .Where(t => t.Name != "")
            .Select(t => t.Name)
            .Distinct()
            .OrderBy(n => n)
            .ToListAsync(ct);

    /// <summary>
    /// Returns whole top-level themes only (no parent); unlike GetThemeNamesAsync, child themes are
    /// left out and blank names are not filtered.
    /// </summary>
    public async Task<IReadOnlyList<Theme>> GetThemesAsync(CancellationToken ct = default) =>
        await _db.Themes.AsNoTracking()
            .Where(t => t.ParentId == null)
            .OrderBy(t => t.Name)
            .ToListAsync(ct);

    /// <summary>
    /// Builds six option lists in turn. Unlike the name lists, options carry Ids and use no
    /// Distinct, so two rows with one name give two options with different Ids.
    /// </summary>
    public async Task<FilterOptions> GetFilterOptionsAsync(CancellationToken ct = default)
    {
        var publishers = await _db.Publishers.AsNoTracking()
            .Where(p => p.Name != "")
            .OrderBy(p => p.Name)
            .Select(p => new FilterOption(p.Id, p.Name))
            .ToListAsync(ct);
        var series = await _db.Series.AsNoTracking()
            .Where(s => s.Name != "")
            .OrderBy(s => s.Name)
            .Select(s => new FilterOption(s.Id, s.Name))
            .ToListAsync(ct);
        // Only creators in the photographer or illustrator role are offered.
        var creators = await _db.Creators.AsNoTracking()
            .Where(c => c.Name != ""
                && (c.Role == CreatorRole.Photographer || c.Role == CreatorRole.Illustrator))
            .OrderBy(c => c.Name)
            .Select(c => new FilterOption(c.Id, c.Name))
            .ToListAsync(ct);
        var themes = await _db.Themes.AsNoTracking()
            .Where(t => t.Name != "")
            .OrderBy(t => t.Name)
            .Select(t => new FilterOption(t.Id, t.Name))
            .ToListAsync(ct);
        // Places keep blank names and carry Type and ParentId; they are ordered by type first,
        // then name.
        var places = await _db.Places.AsNoTracking()
            .OrderBy(p => p.Type).ThenBy(p => p.Name)
            .Select(p => new PlaceOption(p.Id, p.Name, p.Type, p.ParentId))
            .ToListAsync(ct);
        // Formats are free text on the types themselves, so nulls and empty strings are excluded
        // and repeats collapsed; the ! is safe after that filter.
        var formats = await _db.PostcardTypes.AsNoTracking()
            .Where(t => t.FormatName != null && t.FormatName != "")
            .Select(t => t.FormatName!)
            .Distinct()
            .OrderBy(f => f)
            .ToListAsync(ct);
        return new FilterOptions(
            publishers,
            series,
            creators,
            themes,
            places,
            formats);
    }

    /// <summary>
    /// Quick-search suggestions: up to 200 distinct titles plus publisher, place and
    /// theme names, without blanks or case-insensitive duplicates, sorted.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default)
    {
        // Take(200) caps only titles and runs with no ordering, so the query fixes no sort that
        // picks which titles are kept; the other sources are uncapped.
        var titles = await _db.PostcardTypes.AsNoTracking()
            .Where(t => t.Title != "")
            .Select(t => t.Title)
            .Distinct()
            .Take(200)
            .ToListAsync(ct);
        var publishers = await _db.Publishers.AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync(ct);
        var places = await _db.Places.AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync(ct);
        // Both theme names are fetched so CatalogTerms.Theme can turn each pair into one string.
        var themes = await _db.Themes.AsNoTracking()
            .Select(t => new { t.Name, t.NameEn })
            .ToListAsync(ct);

        // The blank check here covers publisher, place and theme names, which the queries did not
        // filter. Distinct ignores case and keeps the first occurrence, so a title "Nice" wins
        // over a place "nice"; the result is sorted by current culture.
        return titles
            .Concat(publishers)
            .Concat(places)
            .Concat(themes.Select(t => CatalogTerms.Theme(t.Name, t.NameEn)))
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s, StringComparer.CurrentCulture)
            .ToList();
    }

    /// <summary>
    /// A null filter returns the query unchanged; otherwise each criterion that is set adds its own
    /// Where, so all set criteria must match.
    /// </summary>
    private static IQueryable<PostcardType> Apply(IQueryable<PostcardType> q, CatalogueFilter? f)
    {
        if (f is null) return q;
        if (f.Era is { } era) q = q.Where(t => t.Era == era);
        if (f.ProductionType is { } prod) q = q.Where(t => t.ProductionType == prod);
        if (f.PlaceId is { } placeId) q = q.Where(t => t.PlaceId == placeId);
        // A theme matches either as the primary theme or through any theme link.
        if (f.ThemeId is { } themeId) q = q.Where(t => t.PrimaryThemeId == themeId
            || t.ThemeLinks.Any(l => l.ThemeId == themeId));
        // Publisher matches by exact name; whitespace-only input is ignored, and types with no
        // publisher never match.
        if (!string.IsNullOrWhiteSpace(f.Publisher))
            q = q.Where(t => t.Publisher != null && t.Publisher.Name == f.Publisher);
        return q;
    }

    /// <summary>
    /// Loads the full detail graph untracked, so changes to the returned object persist only when
    /// passed to UpdateTypeAsync.
    /// </summary>
    public async Task<PostcardType?> GetByIdAsync(Guid id, CancellationToken ct = default) =>
        await _db.PostcardTypes.AsNoTracking()
            .Include(t => t.Publisher)
            .Include(t => t.Printer)
            .Include(t => t.Photographer)
            .Include(t => t.Illustrator)
            .Include(t => t.Series)
            .Include(t => t.Place)
            .Include(t => t.PrimaryTheme)
            .Include(t => t.ThemeLinks).ThenInclude(l => l.Theme)
            .Include(t => t.Images)
            .Include(t => t.ExternalIdentifiers)
            .FirstOrDefaultAsync(t => t.Id == id, ct);

    /// <summary>Apply edits the user made to the details panel.</summary>
    public async Task UpdateTypeAsync(PostcardType type, CancellationToken ct = default)
    {
        // Loaded with tracking so the assignments below become an update; an unknown Id returns
        // without saving.
        var tracked = await _db.PostcardTypes.FirstOrDefaultAsync(x => x.Id == type.Id, ct);
        if (tracked is null) return;
        // Only scalar and foreign-key values are copied; images, theme links and external
        // identifiers on the passed object are not saved here.
        tracked.Title = type.Title;
        tracked.PrintedCaption = type.PrintedCaption;
        tracked.Description = type.Description;
        tracked.PublisherId = type.PublisherId;
        tracked.PrinterId = type.PrinterId;
        tracked.PhotographerId = type.PhotographerId;
        tracked.IllustratorId = type.IllustratorId;
        tracked.SeriesId = type.SeriesId;
        tracked.PublisherReference = type.PublisherReference;
        tracked.SeriesNumber = type.SeriesNumber;
        tracked.PlaceId = type.PlaceId;
        tracked.PrimaryThemeId = type.PrimaryThemeId;
        tracked.EstimatedYearFrom = type.EstimatedYearFrom;
        tracked.EstimatedYearTo = type.EstimatedYearTo;
        tracked.DateDisplay = type.DateDisplay;
        tracked.Era = type.Era;
        tracked.BackType = type.BackType;
        tracked.ProductionType = type.ProductionType;
        tracked.PrintTechnique = type.PrintTechnique;
        tracked.ColorMode = type.ColorMode;
        tracked.Orientation = type.Orientation;
        tracked.WidthMm = type.WidthMm;
        tracked.HeightMm = type.HeightMm;
        tracked.FormatName = type.FormatName;
        tracked.FrontDescription = type.FrontDescription;
        tracked.BackDescription = type.BackDescription;
        tracked.OriginalPrintedText = type.OriginalPrintedText;
        tracked.NormalizedPrintedText = type.NormalizedPrintedText;
        tracked.DescriptionFr = type.DescriptionFr;
        tracked.DescriptionEn = type.DescriptionEn;
        tracked.Keywords = type.Keywords;
        tracked.Notes = type.Notes;
        // The timestamp is set in UTC here, whatever value the passed object holds.
        tracked.UpdatedAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>Attach a user image (file or "from collection") to one face of a type.</summary>
    public async Task SetTypeImageAsync(Guid typeId, PostcardFace face, PostcardImage image,
        CancellationToken ct = default)
    {
        // Images are included so the current images of the chosen face can be found and removed.
        var type = await _db.PostcardTypes.Include(x => x.Images)
            .FirstOrDefaultAsync(x => x.Id == typeId, ct);
        if (type is null) return;
        var existing = type.Images.Where(i => i.Face == face).ToList();
        // Removal and the add below are saved together, leaving the new image as the face's only
        // image after this call.
        _db.PostcardImages.RemoveRange(existing);
        // Overwrites the incoming image's identity and links: fresh Id, tied to the type rather
        // than a collection postcard, face set and marked user-owned.
        image.Id = Guid.NewGuid();
        image.PostcardTypeId = typeId;
        image.CollectionPostcardId = null;
        image.Face = face;
        image.IsUserOwned = true;
        _db.PostcardImages.Add(image);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>Remove a type from the catalogue.</summary>
    public Task DeleteTypeAsync(Guid id, CancellationToken ct = default) =>
        _db.Database.ExecuteSqlInterpolatedAsync($"DELETE FROM PostcardTypes WHERE Id = {id}", ct);
}
