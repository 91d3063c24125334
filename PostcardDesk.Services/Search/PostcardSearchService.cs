/*
 * Searches the postcard catalog through the PostcardSearch full-text table, using a raw SQL MATCH
 * ordered by rank, and falls back to a plain title substring filter when the raw query path
 * throws. When CatalogTerms.English is on, first-page results are topped up by an in-memory
 * matcher. That matcher loads every postcard type with its themes and vocabulary terms, normalizes
 * them, and requires each query word to prefix-match some label word. RebuildRelatedIndexAsync
 * fills the Extra column of the same table with related names, so the MATCH queries can also find
 * publisher, place and theme names.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Search;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;

namespace PostcardDesk.Services.Search;

public class PostcardSearchService : ISearchService
{
    private readonly CatalogDbContext _db;

    public PostcardSearchService(CatalogDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Returns FTS hits in rank order, followed by English matches up to limit. A null from
    /// FtsQueryBuilder.Build returns an empty list without querying the database.
    /// </summary>
    public async Task<IReadOnlyList<Guid>> SearchPostcardTypeIdsAsync(string query, int limit = 2000, CancellationToken ct = default)
    {
        var fts = FtsQueryBuilder.Build(query);
        if (fts is null) return Array.Empty<Guid>();
        try
        {
            var rows = await _db.Database.SqlQueryRaw<string>(
                    """
                    SELECT PostcardTypeId AS Value FROM PostcardSearch WHERE PostcardSearch MATCH {0}
                    ORDER BY rank LIMIT {1}
                    """,
                    fts, limit)
                .ToListAsync(ct);
            // Ids come back as text, and Guid.Parse throws on a malformed one, which sends control
            // to the title fallback below.
            var result = rows.Select(Guid.Parse).ToList();
            await AppendEnglishAsync(result, query, limit, ct);
            return result;
        }
        catch
        {
            // Any exception in the try lands here, including one from the English top-up. The
            // filter uses the raw query string, not the FTS expression.
            return await _db.PostcardTypes.AsNoTracking()
                .Where(t => t.Title.Contains(query))
                .Select(t => t.Id)
                .Take(limit)
                .ToListAsync(ct);
        }
    }

    /// <summary>
    /// offset pages only the FTS rows. Of the two result paths, only the fallback skips the
    /// Publisher and Place includes.
    /// </summary>
    public async Task<IReadOnlyList<PostcardType>> SearchPostcardTypesAsync(string query, int limit = 50, int offset = 0, CancellationToken ct = default)
    {
        var fts = FtsQueryBuilder.Build(query);
        if (fts is null) return Array.Empty<PostcardType>();
        List<string> orderedIds;
        try
        {
            orderedIds = await _db.Database.SqlQueryRaw<string>(
                    """
                    SELECT PostcardTypeId AS Value FROM PostcardSearch WHERE PostcardSearch MATCH {0}
                    ORDER BY rank LIMIT {1} OFFSET {2}
                    """,
                    fts, limit, offset)
                .ToListAsync(ct);
        }
        catch
        {
            return await _db.PostcardTypes.AsNoTracking().Include(t => t.Images)
                .Where(t => t.Title.Contains(query))
                .Skip(offset)
                .Take(limit)
                .ToListAsync(ct);
        }

        var guids = orderedIds.Select(Guid.Parse).ToList();
        // English matches have no paging position, so they are appended only on the first page.
        // For example, limit 50 with 30 FTS hits can add up to 20 more.
        if (offset == 0) await AppendEnglishAsync(guids, query, limit, ct);
        if (guids.Count == 0) return Array.Empty<PostcardType>();

        // The IN filter returns rows in database order, so the rank map below restores the
        // FTS-then-English order.
        var results = await _db.PostcardTypes.AsNoTracking()
            .Include(t => t.Images)
            .Include(t => t.Publisher)
            .Include(t => t.Place)
            .Where(t => guids.Contains(t.Id))
            .ToListAsync(ct);

        var rank = new Dictionary<Guid, int>();
        for (var i = 0; i < guids.Count; i++) rank[guids[i]] = i;
        // For example, guids [B, A] and loaded [A, B] give ranks B=0 and A=1, so B comes first. An
        // id absent from the map would sort last.
        return results.OrderBy(t => rank.TryGetValue(t.Id, out var r) ? r : int.MaxValue).ToList();
    }

    /// <summary>
    /// Appends records that match the query in English, up to the limit, skipping those already found.
    /// </summary>
    private async Task AppendEnglishAsync(List<Guid> guids, string query, int limit, CancellationToken ct)
    {
        // Stops early when English matching is off or the list is already full, which avoids
        // loading the whole catalog.
        if (!CatalogTerms.English || guids.Count >= limit) return;

        // Seeded with the existing ids so English matches already found by FTS are not added
        // twice.
        var seen = guids.ToHashSet();
        var english = await SearchEnglishAsync(query, ct);
        foreach (var id in english)
        {
            if (guids.Count >= limit) break;
            if (seen.Add(id)) guids.Add(id);
        }
    }

    /// <summary>Matches every query word against the record's English label and taxonomy.</summary>
    private async Task<IReadOnlyList<Guid>> SearchEnglishAsync(string query, CancellationToken ct)
    {
        var queryWords = Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (queryWords.Length == 0) return Array.Empty<Guid>();

        // Each query word becomes a set of alternative forms, and a word counts as matched when a
        // label word starts with any one of them.
        var forms = queryWords.Select(CatalogTerms.EnglishSearchForms).ToList();

        var themes = await _db.Themes.AsNoTracking().ToDictionaryAsync(
            t => t.Id, t => CatalogTerms.ThemeEnglishName(t.Name, t.NameEn), ct);

        var links = (await _db.PostcardThemeLinks.AsNoTracking()
                .Select(l => new { l.PostcardTypeId, l.ThemeId })
                .ToListAsync(ct))
            .ToLookup(l => l.PostcardTypeId, l => l.ThemeId);

        // Ordering by CatalogCode sets the order in which English matches are appended.
        var types = await _db.PostcardTypes.AsNoTracking()
            .OrderBy(t => t.CatalogCode)
            .Select(t => new { t.Id, t.DescriptionEn, t.PrimaryThemeId, t.Era, t.BackType, t.ColorMode, t.PrintTechnique, t.ProductionType })
            .ToListAsync(ct);

        var matched = new List<Guid>();
        foreach (var t in types)
        {
            var parts = new List<string?>
            {
                t.DescriptionEn,
                CatalogTerms.Era(t.Era),
                CatalogTerms.BackType(t.BackType),
                CatalogTerms.ColorMode(t.ColorMode),
                CatalogTerms.Technique(t.PrintTechnique),
                CatalogTerms.ProductionType(t.ProductionType)
            };
            if (t.PrimaryThemeId is { } pid && themes.TryGetValue(pid, out var pname)) parts.Add(pname);
            foreach (var id in links[t.Id])
                if (themes.TryGetValue(id, out var name)) parts.Add(name);

            // The label text goes through the same Normalize as the query, so both sides compare
            // lower-case, accent-free words.
            var words = Normalize(string.Join(' ', parts.Where(s => !string.IsNullOrWhiteSpace(s)))!)
                .Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A query word matches when some label word starts with one of its search forms.
            if (forms.All(wordForms => words.Any(w => wordForms.Any(f => w.StartsWith(f, StringComparison.Ordinal)))))
                matched.Add(t.Id);
        }
        return matched;
    }

    // Lower-case, diacritic-free form with every other non-alphanumeric character turned into a space.
    private static string Normalize(string text)
    {
        var sb = new StringBuilder(text.Length);
        // FormD splits an accented letter into its base letter and a combining mark, and the mark
        // is dropped. For example, "Café-Bar" becomes "cafe bar".
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.NonSpacingMark) continue;
            sb.Append(char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : ' ');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes the searchable related-record text (place names incl. parent chain, publisher,
    /// printer, creators, series, themes) into the FTS index for every catalog card.
    /// </summary>
    public async Task RebuildRelatedIndexAsync(CancellationToken ct = default)
    {
        // All lookup tables are loaded up front, so BuildExtra only does dictionary lookups and
        // issues no queries.
        var places = await _db.Places.AsNoTracking().ToDictionaryAsync(p => p.Id, ct);
        var publishers = await _db.Publishers.AsNoTracking().ToDictionaryAsync(p => p.Id, p => p.Name, ct);
        var printers = await _db.Printers.AsNoTracking().ToDictionaryAsync(p => p.Id, p => p.Name, ct);
        var creators = await _db.Creators.AsNoTracking().ToDictionaryAsync(p => p.Id, p => p.Name, ct);
        var series = await _db.Series.AsNoTracking().ToDictionaryAsync(s => s.Id, s => s.Name, ct);
        var themes = await _db.Themes.AsNoTracking().ToDictionaryAsync(t => t.Id, t => t.Name, ct);

        var links = await _db.PostcardThemeLinks.AsNoTracking()
            .GroupBy(l => l.PostcardTypeId)
            .Select(g => new { TypeId = g.Key, ThemeIds = g.Select(x => x.ThemeId).ToList() })
            .ToDictionaryAsync(x => x.TypeId, x => x.ThemeIds, ct);

        var types = await _db.PostcardTypes.AsNoTracking().ToListAsync(ct);
        foreach (var t in types)
        {
            // Cancellation is checked per row, and rows already updated keep their new text.
            ct.ThrowIfCancellationRequested();
            var extra = BuildExtra(t, places, publishers, printers, creators, series, themes, links);
            // Comparing upper() on both sides matches the stored text id whatever its letter case.
            // A type without a PostcardSearch row updates nothing.
            await _db.Database.ExecuteSqlInterpolatedAsync(
                $"UPDATE PostcardSearch SET Extra = {extra} WHERE upper(PostcardTypeId) = upper({t.Id.ToString()})", ct);
        }
    }

    private static string BuildExtra(
        PostcardType t,
        IReadOnlyDictionary<Guid, Place> places,
        IReadOnlyDictionary<Guid, string> publishers,
        IReadOnlyDictionary<Guid, string> printers,
        IReadOnlyDictionary<Guid, string> creators,
        IReadOnlyDictionary<Guid, string> series,
        IReadOnlyDictionary<Guid, string> themes,
        IReadOnlyDictionary<Guid, List<Guid>> links)
    {
        var sb = new StringBuilder();
        // Skips a null id and an id missing from the map, so dangling references add no text.
        void Add(Guid? id, IReadOnlyDictionary<Guid, string> map)
        {
            if (id is not null && map.TryGetValue(id.Value, out var s)) AppendWord(s);
        }
        void AppendWord(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return;
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(s);
        }

        Add(t.PublisherId, publishers);
        Add(t.PrinterId, printers);
        Add(t.PhotographerId, creators);
        Add(t.IllustratorId, creators);
        Add(t.SeriesId, series);
        if (t.PlaceId is { } placeId)
        {
            // walk the parent chain so searching a state/county finds its member places
            var current = placeId;
            // The depth cap of 12 bounds the walk even if parent ids form a cycle. A town under a
            // county under a state adds all three names, each with its historical name.
            for (var depth = 0; depth < 12 && places.TryGetValue(current, out var p); depth++)
            {
                AppendWord(p.Name);
                AppendWord(p.HistoricalName);
                if (p.ParentId is not { } parent) break;
                current = parent;
            }
        }

        // The primary theme may also appear among the links, which only repeats a word in the
        // text.
        Add(t.PrimaryThemeId, themes);
        if (links.TryGetValue(t.Id, out var themeIds))
            foreach (var id in themeIds) Add(id, themes);

        return sb.ToString();
    }
}
