/*
 * Tests full-text search over postcard types and the combined catalogue filter. Seed.SearchTable
 * creates the search table; without it, search falls back to matching titles.
 * RebuildRelatedIndexAsync adds related text to the index, so a department name only matches after
 * a rebuild. The filter tests check that listing and counting agree for every filter.
 */
using PostcardDesk.Core;
using PostcardDesk.Core.Search;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Search;

namespace PostcardDesk.Tests.Services;

public class SearchTests
{
    [Fact]
    public async Task SearchMatchesWordPrefixesInPostcardSearchAndTheRebuiltRelatedText()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        Seed.SearchTable(data.Catalog());
        var search = new PostcardSearchService(data.Catalog());

        // Prefixes, any case and accents, every word required; operators and quotes are plain words.
        Assert.Equal([s.Abbey.Id], await search.SearchPostcardTypeIdsAsync("abbaye HOMM"));
        Assert.Equal([s.Abbey.Id], await search.SearchPostcardTypeIdsAsync("façade"));
        // Every word is required, and no type has both "abbaye" and "port".
        Assert.Empty(await search.SearchPostcardTypeIdsAsync("abbaye port"));
        // Quotes, a parenthesis and a trailing hyphen do not act as operators; the words port and
        // caen still find the harbour.
        Assert.Equal([s.Harbour.Id], await search.SearchPostcardTypeIdsAsync("\"port\" (caen-"));
        // Input with only punctuation gives no match and no error.
        Assert.Empty(await search.SearchPostcardTypeIdsAsync(" - ; "));
        // Build returns null when no word is left.
        Assert.Null(FtsQueryBuilder.Build("«—»"));

        var first = await search.SearchPostcardTypesAsync("de", limit: 1);
        var second = await search.SearchPostcardTypesAsync("de", limit: 1, offset: 1);
        // limit and offset page through the matches: one result per call, and the two pages
        // together give both "de" matches.
        Assert.Equal(new[] { s.Abbey.Id, s.Harbour.Id }.Order(), new[] { first.Single().Id, second.Single().Id }.Order());
        Assert.Equal("Neurdein", (await search.SearchPostcardTypesAsync("abbaye")).Single().Publisher!.Name);

        // The related text (place chain, publisher, series, themes) finds a type by its department.
        Assert.Empty(await search.SearchPostcardTypeIdsAsync("calvados"));
        await search.RebuildRelatedIndexAsync();
        Assert.Equal(new[] { s.Abbey.Id, s.Harbour.Id }.Order(), (await search.SearchPostcardTypeIdsAsync("calvados")).Order());
        // Series and theme words both match, and "eglises" without an accent finds "Églises".
        Assert.Equal([s.Abbey.Id], await search.SearchPostcardTypeIdsAsync("pittoresque eglises"));
    }

    [Fact]
    public async Task WithoutTheSearchTableTitlesAreMatchedInstead()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var search = new PostcardSearchService(data.Catalog());

        Assert.Equal([s.Colosseum.Id], await search.SearchPostcardTypeIdsAsync("Colosseo"));
        Assert.Equal(s.Harbour.Id, (await search.SearchPostcardTypesAsync("port")).Single().Id);
        // Without the search table related text is not searched, so the department name finds
        // nothing.
        Assert.Empty(await search.SearchPostcardTypeIdsAsync("Calvados"));
    }

    private static PostcardFilterService Filter(TestData data) => new(data.Catalog(), data.User(),
        new PostcardSearchService(data.Catalog()), new PostcardTypeResolver(data.Catalog()));

    [Fact]
    public async Task CatalogueFilterCombinesQueryPlaceSubtreeAndFacets()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        Seed.SearchTable(data.Catalog());
        var filter = Filter(data);

        async Task<Guid[]> Ids(PostcardFilter f)
        {
            var list = await filter.FilterCatalogueAsync(f);
            // Each filter is also counted, and the count must equal the length of the list.
            Assert.Equal(list.Count, await filter.CountCatalogueAsync(f));
            return list.Select(t => t.Id).ToArray();
        }

        // A place takes in its whole subtree; the most specific level set wins.
        Assert.Equal([s.Abbey.Id, s.Harbour.Id], await Ids(new PostcardFilter { CountryId = s.France.Id }));
        // The municipality wins over a conflicting country: Caen set together with Italia still
        // gives the abbey.
        Assert.Equal([s.Abbey.Id], await Ids(new PostcardFilter { CountryId = s.Italia.Id, MunicipalityId = s.Caen.Id }));
        Assert.Equal(new[] { s.Abbey.Id, s.Harbour.Id }.Order(), (await Ids(new PostcardFilter { Query = "de" })).Order());
        Assert.Equal([s.Harbour.Id], await Ids(new PostcardFilter { Query = "de", ThemeId = s.Ports.Id }));
        // Query and country must both hold, and no Italian type matches "de".
        Assert.Empty(await Ids(new PostcardFilter { Query = "de", CountryId = s.Italia.Id }));
        Assert.Empty(await Ids(new PostcardFilter { Query = "zzz" }));
        Assert.Equal([s.Harbour.Id], await Ids(new PostcardFilter { CreatorId = s.Illustrator.Id }));
        Assert.Equal([s.Abbey.Id, s.Colosseum.Id], await Ids(new PostcardFilter { FormatName = "9x14" }));
        // Years overlap; undated types always pass.
        Assert.Equal([s.Untitled.Id, s.Abbey.Id], await Ids(new PostcardFilter { YearFrom = 1910, YearTo = 1920 }));
        Assert.Equal([s.Colosseum.Id], await Ids(new PostcardFilter { PrintTechnique = PrintTechnique.Phototypie, Era = PostcardEra.Precursor }));
        // With no filter, skip 1 and take 2 return two types.
        Assert.Equal(2, (await filter.FilterCatalogueAsync(new PostcardFilter(), skip: 1, take: 2)).Count);
    }
}
