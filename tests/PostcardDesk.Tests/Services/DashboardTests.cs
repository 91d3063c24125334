/*
 * Tests the wishlist, dashboard statistics and ticker insights over a seeded catalogue and a user
 * collection. DashboardService reads both stores plus a type resolver. With an empty collection
 * its stats describe the catalogue and set BasedOnCatalogue; once cards exist the counts come from
 * the collection. A card whose type id is absent from the catalogue still counts toward the card
 * totals.
 */
using PostcardDesk.Core;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Entities;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Dashboard;

namespace PostcardDesk.Tests.Services;

public class DashboardTests
{
    /// <summary>
    /// Each call builds a new service on fresh contexts, so stats reflect the cards just added.
    /// </summary>
    private static DashboardService Dashboard(TestData data) =>
        new(data.Catalog(), data.User(), new PostcardTypeResolver(data.Catalog()));

    [Fact]
    public async Task WishlistMarksATypeOnceAndReadsItFromTheCatalogue()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var wishlist = new WishlistService(data.User(), data.Catalog());

        Assert.Empty(await wishlist.GetWantedAsync());
        // Marking twice keeps one entry, unmarking removes it, and unmarking a type never marked
        // does nothing.
        await wishlist.SetWantedAsync(s.Harbour.Id, true);
        await wishlist.SetWantedAsync(s.Harbour.Id, true);
        await wishlist.SetWantedAsync(s.Abbey.Id, true);
        await wishlist.SetWantedAsync(s.Abbey.Id, false);
        await wishlist.SetWantedAsync(s.Colosseum.Id, false);

        Assert.Equal([s.Harbour.Id], await wishlist.GetWantedIdsAsync());
        Assert.True(await wishlist.IsWantedAsync(s.Harbour.Id));
        var wanted = Assert.Single(await new WishlistService(data.User(), data.Catalog()).GetWantedAsync());
        // Wanted types come back with publisher and place loaded from the catalogue.
        Assert.Equal(("Le port de Caen", "Lévy", "Calvados"), (wanted.Title, wanted.Publisher!.Name, wanted.Place!.Name));
    }

    [Fact]
    public async Task StatsFallBackToTheCatalogueThenCountTheCollection()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());

        var empty = await Dashboard(data).GetStatsAsync();
        Assert.True(empty.BasedOnCatalogue);
        // With no cards the figures describe the catalogue: 4 types spread over 2 countries and 2
        // municipalities.
        Assert.Equal((0, 4, 4, 2, 2), (empty.CollectionCount, empty.TotalCardCount, empty.CatalogueTypeCount, empty.CountryCount, empty.MunicipalityCount));
        Assert.Equal(["L'Abbaye aux Hommes", "Le port de Caen"], empty.Showcase.Select(r => r.Title));
        // Showcase entries use the thumbnail path; the featured card uses the full front and back
        // images.
        Assert.Equal("reference/a1.thumb.jpg", empty.Showcase[0].ThumbnailPath);
        Assert.Equal(("L'Abbaye aux Hommes", "Neurdein — Caen — vers 1905"), (empty.Featured!.Title, empty.Featured.Subtitle));
        Assert.Equal(("reference/a1.jpg", "reference/a1-back.jpg"), (empty.Featured.FrontImagePath, empty.Featured.BackImagePath));
        // One of the 4 types has no era, so Unknown is 1 / 4 = 25 %.
        Assert.Equal(25.0, empty.EraDistribution.Single(e => e.Label == CatalogTerms.T("TermUnknown")).Percent);

        var collection = Seed.Collection(data);
        var photo = new CollectionPostcard { PostcardTypeId = s.Harbour.Id, IsUsed = true, EstimatedValue = 8m, IsFavorite = true };
        photo.Images.Add(new PostcardImage { Face = PostcardFace.Back, LocalPath = "back.jpg", IsUserOwned = true });
        await collection.AddAsync(photo);
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Harbour.Id, EstimatedValue = 4.5m });
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Colosseum.Id });
        // A card whose type id does not exist in the catalogue.
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = Guid.NewGuid() });

        var stats = await Dashboard(data).GetStatsAsync();
        Assert.False(stats.BasedOnCatalogue);
        // The estimated total is 8 + 4.5 = 12.5, with one used card and one favourite. The two
        // places are those of the harbour and Colosseum types.
        Assert.Equal((4, 4, 2, 1, 1, 12.5m), (stats.CollectionCount, stats.TotalCardCount, stats.PlaceCount, stats.UsedCount, stats.FavoriteCount, stats.EstimatedValueTotal));
        Assert.Equal((2, 1, 1), (stats.CountryCount, stats.MunicipalityCount, stats.PublisherCount));
        Assert.Equal([new LabeledCount("Lévy", 2)], stats.TopPublishersCollection);
        var interwar = stats.EraDistributionCollection[0];
        // The two harbour cards are interwar, 2 of 4 cards = 50 %, and the era carries a fixed
        // colour.
        Assert.Equal((CatalogTerms.Era(PostcardEra.Interwar), 2, 50.0, "#F16D50"), (interwar.Label, interwar.Count, interwar.Percent, interwar.ColorHex));
        // The user's back scan is used as that recent acquisition's thumbnail.
        Assert.Equal("back.jpg", stats.RecentAcquisitions.Single(r => r.ThumbnailPath != null).ThumbnailPath);

        // A card with a back scan only shows it on the front too.
        var harbour = await Dashboard(data).GetFeaturedAsync(s.Harbour.Id);
        Assert.Equal(("reference/a2-back.jpg", "reference/a2-back.jpg"), (harbour!.FrontImagePath, harbour.BackImagePath));
        // A type without a title gets the default card label; an unknown id gives null.
        Assert.Equal(CatalogTerms.T("CardPostcardDefault"), (await Dashboard(data).GetFeaturedAsync(s.Untitled.Id))!.Title);
        Assert.Null(await Dashboard(data).GetFeaturedAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task TickerCountsOwnedTypesThemesTheOldestCardAndTheLargestEra()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var ticker = new TickerInsightsService(data.Catalog(), data.User());

        // With no cards there are 4 catalogue types and none owned, and the oldest type is the
        // 1899 Colosseum.
        var none = await ticker.GetAsync();
        Assert.Equal((4, 0, 0), (none.CatalogueTypes, none.OwnedTypes, none.OwnedCards));
        Assert.Empty(none.Themes);
        Assert.Contains(none.Featured.Id, new[] { s.Abbey.Id, s.Harbour.Id });
        Assert.Equal((s.Colosseum.Id, 1899), (none.Oldest.Id, none.Oldest.Year));

        var collection = Seed.Collection(data);
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Abbey.Id });
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Abbey.Id });
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = Guid.NewGuid() });
        // Of the four cards, two share the abbey, one has an unknown type id and one has no type.
        // So one type is owned but four cards are counted.
        await collection.AddAsync(new CollectionPostcard());

        var insights = await new TickerInsightsService(data.Catalog(), data.User()).GetAsync();
        Assert.Equal((1, 4), (insights.OwnedTypes, insights.OwnedCards));
        var churches = Assert.Single(insights.Themes);
        // Only the churches theme has an owned type: 1 of its 1 catalogue type.
        Assert.Equal((s.Churches.Id, 1, 1), (churches.ThemeId, churches.OwnedTypes, churches.CatalogueTypes));
        // The featured card prefers a type not owned yet.
        Assert.Equal(s.Harbour.Id, insights.Featured.Id);
        // The largest era counts 1, which is 25 %, one out of four.
        Assert.Equal(1, insights.DominantEra.Count);
        Assert.Equal(25, insights.DominantEra.Percent);
    }
}
