using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;

namespace PostcardDesk.Services.Dashboard;

public class DashboardService : IDashboardService
{
    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;
    private readonly PostcardTypeResolver _resolver;

    public DashboardService(CatalogDbContext catalog, UserDbContext user, PostcardTypeResolver resolver)
    {
        _catalog = catalog;
        _user = user;
        _resolver = resolver;
    }

    public async Task<DashboardStats> GetStatsAsync(CancellationToken ct = default)
    {
        var owned = await _user.CollectionPostcards.AsNoTracking()
            .Include(c => c.Images)
            .ToListAsync(ct);
        await _resolver.AttachAsync(owned, ct);

        var catalogueCount = await _catalog.PostcardTypes.AsNoTracking().CountAsync(ct);
        // Base the place counts on the user's collection when it's in use,
        // otherwise fall back to the shared catalogue.
        var basedOnCatalogue = owned.Count == 0;
        var all = await _catalog.PostcardTypes.AsNoTracking()
            .Include(t => t.Publisher)
            .Include(t => t.Place)
            .Include(t => t.Images)
            .ToListAsync(ct);

        // Publishers are kept with repeats so the top-publisher ranking below counts every owned
        // copy; PublisherCount de-duplicates them separately.
        var publishers = owned.Select(c => c.PostcardType?.Publisher?.Name)
            .Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p!).ToList();
        // Always counts places from the collection, even in catalogue mode, so this is 0 when
        // nothing is owned while country and municipality counts come from the catalogue.
        var placeCount = owned.Select(c => c.PostcardType?.PlaceId)
            .Where(p => p.HasValue).Select(p => p!.Value).Distinct().Count();

        var countedTypes = basedOnCatalogue
            ? (IEnumerable<PostcardType>)all
            : owned.Select(c => c.PostcardType).Where(t => t != null).Select(t => t!);
        // In collection mode a card owned twice contributes its place twice here; the counts below
        // de-duplicate, so repeats don't inflate them.
        var places = countedTypes.Select(t => t.Place).Where(p => p != null)
            .Select(p => p!).ToList();
        // Country codes are upper-cased before Distinct so "se" and "SE" count as one country;
        // blank codes are ignored.
        var countryCount = places.Select(p => p.CountryCode)
            .Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c!.ToUpperInvariant())
            .Distinct().Count();
        // Counts distinct place ids, not names, so two municipalities sharing a name both count.
        var municipalityCount = places.Where(p => p.Type == PlaceType.Municipality)
            .Select(p => p.Id).Distinct().Count();
        var favoriteCount = owned.Count(c => c.IsFavorite);

        return new DashboardStats
        {
            CollectionCount = owned.Count,
            PlaceCount = placeCount,
            PublisherCount = publishers.Distinct().Count(),
            UsedCount = owned.Count(c => c.IsUsed),
            // Estimated money tied up in the collection (sum of what each card is worth).
            // Cards with no value contribute 0 rather than skewing the total.
            EstimatedValueTotal = owned.Sum(c => c.EstimatedValue ?? 0m),
            // How many cards the headline counts refer to: the whole collection in
            // collection mode, every catalogued card in catalogue mode. Lets the
            // dashboard label the number so it isn't read as the collection size.
            TotalCardCount = basedOnCatalogue ? catalogueCount : owned.Count,
            CountryCount = countryCount,
            MunicipalityCount = municipalityCount,
            FavoriteCount = favoriteCount,
            CatalogueTypeCount = catalogueCount,
            TopPublishers = TopLabels(all.Select(t => t.Publisher?.Name)),
            TopPublishersCollection = TopLabels(publishers),
            EraDistribution = BuildEras(all.Select(t => t.Era)),
            EraDistributionCollection = BuildEras(owned.Select(c => c.PostcardType?.Era ?? PostcardEra.Unknown)),
            RecentAcquisitions = owned.OrderByDescending(c => c.CreatedAt).Take(24).Select(c => new RecentAcquisition(
                c.Id, c.PostcardType?.Title, c.PostcardType?.Publisher?.Name,
                c.PostcardType?.Place?.Name, c.PostcardType?.DateDisplay, c.CreatedAt,
                // Prefer a real front scan; fall back to the reverse, then any image, so a
                // postcard that only has a reverse scan still shows a visual.
                c.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.ThumbnailPath
                    ?? c.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.LocalPath
                    ?? c.Images.FirstOrDefault(i => i.Face == PostcardFace.Back)?.LocalPath
                    ?? c.Images.FirstOrDefault()?.LocalPath,
                c.PurchaseDate)).ToList(),
            // "Latest additions" comes from the shared catalogue, not the user's
            // collection — catalogue entries with scans, ordered by catalogue code.
            Showcase = all.Where(t => t.Images.Any()).OrderBy(t => t.CatalogCode).Take(24).Select(t =>
            {
                // Showcase prefers the front thumbnail, then the front full image, then whatever
                // image comes first.
                var front = t.Images.FirstOrDefault(i => i.Face == PostcardFace.Front);
                return new RecentAcquisition(t.Id, t.Title, t.Publisher?.Name, t.Place?.Name,
                    t.DateDisplay, t.CreatedAt,
                    front?.ThumbnailPath ?? front?.LocalPath ?? t.Images.FirstOrDefault()?.LocalPath);
            }).ToList(),
            BasedOnCatalogue = basedOnCatalogue,
            Featured = BuildFeatured(all)
        };
    }

    /// <summary>
    /// Groups by exact string, so names differing only in case or spacing count apart; ties in
    /// Count keep first-seen order, and at most 5 come back.
    /// </summary>
    private static List<LabeledCount> TopLabels(IEnumerable<string?> source) =>
        source.Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a!).GroupBy(a => a)
            .Select(g => new LabeledCount(g.Key, g.Count())).OrderByDescending(x => x.Count).Take(5).ToList();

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

    /// <summary>
    /// Slices come out largest first; an empty input returns an empty list so the percentage
    /// division never runs with a zero total.
    /// </summary>
    private static List<PeriodSlice> BuildEras(IEnumerable<PostcardEra> eras)
    {
        var counts = eras.GroupBy(e => e).Select(g => (g.Key, Count: g.Count())).OrderByDescending(x => x.Count).ToList();
        var total = counts.Sum(x => x.Count);
        if (total == 0) return new List<PeriodSlice>();
        return counts.Select(x =>
        {
            // Eras without an entry in EraColors get the same grey as Unknown instead of failing
            // the lookup.
            var cssColor = EraColors.TryGetValue(x.Key, out var c) ? c : "#C7CDD6";
            return new PeriodSlice(
                x.Key == PostcardEra.Unknown ? CatalogTerms.T("TermUnknown") : CatalogTerms.Era(x.Key), x.Count,
                // Round to 1 decimal so the bars don't look truncated (e.g. 38.8, not 38.8888…)
                Math.Round(100.0 * x.Count / total, 1), cssColor);
        }).ToList();
    }

    /// <summary>
    /// Loads one catalogue card by its id and builds its showcase card (front+reverse
    /// previews for the dashboard's wall). Returns null when the card no longer exists.
    /// </summary>
    public async Task<FeaturedPostcard?> GetFeaturedAsync(Guid postcardTypeId,
        CancellationToken ct = default)
    {
        // Loads the same related data as the dashboard query so BuildFeatured sees publisher,
        // place and images populated.
        var t = await _catalog.PostcardTypes.AsNoTracking()
            .Include(x => x.Publisher)
            .Include(x => x.Place)
            .Include(x => x.Images)
            .FirstOrDefaultAsync(x => x.Id == postcardTypeId, ct);
        return t is null ? null : BuildFeatured(t);
    }

    /// <summary>
    /// Returns null for an empty list or when no card has any image; the dashboard then shows its
    /// empty state.
    /// </summary>
    private static FeaturedPostcard? BuildFeatured(List<PostcardType> types)
    {
        // Prefer a card that has a front scan to show; otherwise any card with a
        // scan; otherwise nothing (back to the empty state).
        var source = types.FirstOrDefault(x => x.Images.Any(i => i.Face == PostcardFace.Front))
                     ?? types.FirstOrDefault(x => x.Images.Any());
        return source is null ? null : BuildFeatured(source);
    }

    /// <summary>
    /// Only the reverse is left null when missing; obverse is null only if the card has no images
    /// at all, since it falls back to the first image of any face.
    /// </summary>
    private static FeaturedPostcard BuildFeatured(PostcardType t)
    {
        // The showcase wall has room for a front and a reverse scan (shown together like
        // the card detail). The front falls back to any image so a card with only one
        // scan still shows.
        var obverse = t.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)
                      ?? t.Images.FirstOrDefault();
        var reverse = t.Images.FirstOrDefault(i => i.Face == PostcardFace.Back);

        // Blank parts are dropped before joining, so a card with only a place gives "Place"
        // without stray separators, and one with none gives an empty caption.
        var caption = string.Join(" — ", new[] { t.Publisher?.Name, t.Place?.Name, t.DateDisplay }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        return new FeaturedPostcard(
            t.Id,
            string.IsNullOrWhiteSpace(t.Title) ? CatalogTerms.T("CardPostcardDefault") : t.Title,
            caption, t.Publisher?.Name, t.Place?.Name, t.DateDisplay,
            t.PublisherReference,
            t.PrintedCaption,
            t.DescriptionLocalized,
            obverse?.LocalPath,
            reverse?.LocalPath,
            t.FormatName,
            t.PrintTechnique is { } tq ? CatalogTerms.Technique(tq) : null,
            t.ColorMode == ColorMode.Unknown ? null : CatalogTerms.ColorMode(t.ColorMode));
    }
}
