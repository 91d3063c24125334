using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;

namespace PostcardDesk.Services.Dashboard;

/// <summary>
/// Aggregates the dashboard ticker's inputs in a handful of DB round-trips. Works against
/// <see cref="CatalogDbContext"/> (shared catalog) and <see cref="UserDbContext"/> (personal collection).
/// </summary>
public class TickerInsightsService : ITickerInsightsService
{
    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;

    public TickerInsightsService(CatalogDbContext catalog, UserDbContext user)
    {
        _catalog = catalog;
        _user = user;
    }

    public async Task<TickerInsights> GetAsync(CancellationToken ct = default)
    {
        // 1) catalogue snapshot (shared)
        var types = await _catalog.PostcardTypes.AsNoTracking()
            .Select(t => new { t.Id, t.PrimaryThemeId, t.Era, t.EstimatedYearFrom, t.Title })
            .ToListAsync(ct);
        var typeIds = types.Select(t => t.Id).ToHashSet();
        var catalogueSize = types.Count;

        // 2) user-owned types (intersected with the catalogue so foreign ids are dropped)
        var ownedCount = await _user.CollectionPostcards.AsNoTracking().CountAsync(ct);
        // Only non-null type ids are counted, and Distinct makes this a count of types, unlike
        // ownedCount which counts every copy, including ones with no type.
        var ownedIds = (await _user.CollectionPostcards.AsNoTracking()
            .Where(c => c.PostcardTypeId != null)
            .Select(c => c.PostcardTypeId!.Value)
            .Distinct()
            .ToListAsync(ct))
            .Where(typeIds.Contains)
            .ToHashSet();

        // 3) theme links (shared). Build "themes each type belongs to" = union of many-to-many links and
        //    the type's primary theme, deduplicated.
        var links = (await _catalog.PostcardThemeLinks.AsNoTracking()
            .Select(l => new { l.PostcardTypeId, l.ThemeId })
            .ToListAsync(ct))
            .ToLookup(l => l.PostcardTypeId, l => l.ThemeId);
        var themesOfType = types.ToDictionary(
            t => t.Id,
            t =>
            {
                // Indexing a lookup with a missing key yields an empty sequence, so types without
                // links still get a set, possibly empty.
                var s = links[t.Id].ToHashSet();
                if (t.PrimaryThemeId is { } p) s.Add(p);
                return s;
            });

        var themes = await _catalog.Themes.AsNoTracking().ToListAsync(ct);
        var progress = themes.Select(th =>
        {
            // A theme with no member types has CatalogueTypes of 0, but the OwnedTypes > 0 filter
            // removes it before the ratio below divides by it.
            var members = themesOfType.Where(kv => kv.Value.Contains(th.Id)).Select(kv => kv.Key).ToList();
            var owned = members.Count(ownedIds.Contains);
            return new ThemeProgress(th.Id, th.Name, th.NameEn, owned, members.Count);
        })
            .Where(p => p.OwnedTypes > 0)
            .OrderByDescending(p => p.OwnedTypes)
            .ThenByDescending(p => (double)p.OwnedTypes / p.CatalogueTypes)
            .ToList();

        // 4) images, picked at random (cheap: fetch types with images and choose in memory), preferring
        //    types the user doesn't own yet.
        var images = await _catalog.PostcardTypes.AsNoTracking()
            .Where(t => t.Images.Any())
            .Select(t => new { t.Id, t.Title, Place = t.Place != null ? t.Place.Name : null, t.DateDisplay })
            .ToListAsync(ct);
        var fresh = images.Where(t => !ownedIds.Contains(t.Id)).ToList();
        // Only fall back to the full pool when there are no unowned images left at all (e.g. a
        // fully-owned collection).
        if (fresh.Count == 0) fresh = images;
        // Random.Shared is used so concurrent requests can pick without sharing a lock-free Random
        // instance; Next(n) returns 0..n-1, so an index is always in range here.
        var pick = fresh.Count == 0 ? null : fresh[Random.Shared.Next(fresh.Count)];
        // A picked postcard with a blank title yields no image fact rather than a second pick.
        var image = pick is null || string.IsNullOrWhiteSpace(pick.Title)
            ? null
            : new TickerPostcard(pick.Id, pick.Title, pick.Place, pick.DateDisplay);

        // 5) oldest type: smallest estimated year, years up to 1800 filtered to avoid undated placeholders
        var oldestPick = types.Where(t => t.EstimatedYearFrom is > 1800 && !string.IsNullOrWhiteSpace(t.Title)).OrderBy(t => t.EstimatedYearFrom).FirstOrDefault();
        // The filter guarantees EstimatedYearFrom has a value, so the null-forgiving Value cannot
        // throw.
        var oldest = oldestPick is null ? null : new OldestPostcardFact(oldestPick.Id, oldestPick.Title, oldestPick.EstimatedYearFrom!.Value);

        // 6) biggest era in the catalogue, with its share of the whole (rounded, for "X% of the catalogue")
        var topEra = types.Where(t => t.Era != PostcardEra.Unknown)
            .GroupBy(t => t.Era)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();
        // The types.Count == 0 guard keeps the share division from running on an empty catalogue;
        // share counts Unknown-era types in the whole, e.g. 30 of 120 types gives 25.
        EraFact? bigEra = topEra is null || types.Count == 0
            ? null
            : new EraFact(topEra.Key, topEra.Count(), (int)Math.Round(100.0 * topEra.Count() / types.Count));

        return new TickerInsights(
            catalogueSize,
            ownedIds.Count,
            ownedCount,
            progress,
            image,
            oldest,
            bigEra);
    }
}
