/*
 * Tests CatalogueService against a seeded catalogue database. It covers filter options, counts,
 * paging, combined filters, search suggestions, updates, image replacement and deletion. Each test
 * seeds a TestData through Seed.Into and gives the service its own Catalog(). Results after a
 * write are read back through a new Catalog() or a second service, so the checks see what was
 * stored.
 */
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Services.Catalogue;

namespace PostcardDesk.Tests.Services;

public class CatalogueServiceTests
{
    [Fact]
    public async Task FilterOptionsCountAndPagesReadTheCatalogue()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var catalogue = new CatalogueService(data.Catalog());

        var options = await catalogue.GetFilterOptionsAsync();
        // Publisher and creator labels are expected in alphabetical order.
        Assert.Equal(["Lévy", "Neurdein"], options.Publishers.Select(o => o.Label));
        Assert.Equal(["Blaise", "Mucha"], options.Creators.Select(o => o.Label));
        Assert.Equal(["9x14"], options.Formats);
        // Each place carries its parent id, here Caen under Calvados.
        Assert.Equal(s.Calvados.Id, options.Places.Single(p => p.Label == "Caen").ParentId);
        Assert.Equal(6, options.Places.Count);

        Assert.Equal(4, await catalogue.CountAsync());
        // A page of two types comes back with publisher and images loaded.
        var page = await catalogue.GetPageAsync(1, 2);
        Assert.Equal(["L'Abbaye aux Hommes", "Le port de Caen"], page.Select(t => t.Title));
        Assert.Equal("Neurdein", page[0].Publisher!.Name);
        Assert.Equal(2, page[0].Images.Count);

        // Filters combine with AND; a theme matches as primary theme or through a link.
        Assert.Equal(1, await catalogue.CountAsync(new CatalogueFilter(ThemeId: s.Ports.Id)));
        Assert.Equal(1, await catalogue.CountAsync(new CatalogueFilter(ThemeId: s.Churches.Id)));
        Assert.Equal(1, await catalogue.CountAsync(new CatalogueFilter(Publisher: "Neurdein", Era: PostcardEra.GoldenAge)));
        Assert.Equal(0, await catalogue.CountAsync(new CatalogueFilter(Publisher: "Neurdein", Era: PostcardEra.Interwar)));
        // A blank publisher does not narrow the result: all 4 types remain.
        Assert.Equal(4, await catalogue.CountAsync(new CatalogueFilter(Publisher: " ")));
        // PlaceId on Roma returns only the Colosseum type.
        Assert.Equal(s.Colosseum.Id, (await catalogue.GetPageAsync(0, 10, new CatalogueFilter(PlaceId: s.Roma.Id))).Single().Id);

        var suggestions = await catalogue.GetSearchSuggestionsAsync();
        Assert.Contains("Caen", suggestions);
        Assert.Contains("Églises", suggestions);
        // Suggestions include place and theme names and contain no empty string.
        Assert.DoesNotContain("", suggestions);
    }

    [Fact]
    public async Task UpdateAndSetImageChangeOnlyWhatTheyName()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var catalogue = new CatalogueService(data.Catalog());

        var edited = await catalogue.GetByIdAsync(s.Abbey.Id);
        Assert.Equal("Caen pittoresque", edited!.Series!.Name);
        edited.Title = "Abbaye aux Hommes";
        edited.SeriesId = null;
        edited.Images.Clear();
        await catalogue.UpdateTypeAsync(edited);
        // Updating a type with an unknown id must not throw or add a row; the count stays 4 below.
        await catalogue.UpdateTypeAsync(new PostcardType { Title = "nobody" });

        // The stored front image is marked user-owned and loses its CollectionPostcardId. The
        // seeded back image is left alone.
        await catalogue.SetTypeImageAsync(s.Abbey.Id, PostcardFace.Front,
            new PostcardImage { LocalPath = "mine.jpg", CollectionPostcardId = Guid.NewGuid() });

        var stored = await new CatalogueService(data.Catalog()).GetByIdAsync(s.Abbey.Id);
        Assert.Equal("Abbaye aux Hommes", stored!.Title);
        Assert.Null(stored.Series);
        Assert.Equal(4, await catalogue.CountAsync());
        var front = stored.Images.Single(i => i.Face == PostcardFace.Front);
        Assert.Equal("mine.jpg", front.LocalPath);
        Assert.True(front.IsUserOwned);
        Assert.Null(front.CollectionPostcardId);
        // The back image survives although Images was cleared before UpdateTypeAsync, so that
        // update does not rewrite the type's image list.
        Assert.Equal("reference/a1-back.jpg", stored.Images.Single(i => i.Face == PostcardFace.Back).LocalPath);
    }

    [Fact]
    public async Task DeletingATypeTakesItsImagesAndThemeLinks()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var catalogue = new CatalogueService(data.Catalog());

        // Deleting two types must also remove their images and theme links, leaving 2 types.
        await catalogue.DeleteTypeAsync(s.Abbey.Id);
        await catalogue.DeleteTypeAsync(s.Harbour.Id);

        using var db = data.Catalog();
        Assert.Equal(2, db.PostcardTypes.Count());
        Assert.Empty(db.PostcardImages);
        Assert.Empty(db.PostcardThemeLinks);
        Assert.Null(await catalogue.GetByIdAsync(s.Abbey.Id));
    }
}
