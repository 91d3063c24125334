/*
 * Tests the collection service, the collection side of the filter service and CSV export over a
 * test database with a catalogue store and a user store. Cards are added through
 * Seed.Collection(data) and read back through a new service on the same data. Cards link to
 * catalogue types by PostcardTypeId and are read back with the type, its series and publisher
 * filled in. The tests also pin down inventory-number suggestion, condition assessment
 * replacement, custom-type upsert and the CSV layout.
 */
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Export;
using PostcardDesk.Services.Search;

namespace PostcardDesk.Tests.Services;

public class CollectionServiceTests
{
    [Fact]
    public async Task AddReadUpdateAndDeleteACardWithItsPhotoAndCatalogueType()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var collection = Seed.Collection(data);

        var card = new CollectionPostcard { PostcardTypeId = s.Abbey.Id, InventoryNumber = "CP-0001", PurchasePrice = 3.5m };
        card.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = "photo.jpg", IsUserOwned = true });
        var id = await collection.AddAsync(card);

        var read = await Seed.Collection(data).GetByIdAsync(id);
        // A newly added card has UpdatedAt equal to CreatedAt.
        Assert.Equal(read!.CreatedAt, read.UpdatedAt);
        Assert.Equal("L'Abbaye aux Hommes", read.PostcardType!.Title);
        Assert.Equal("Caen pittoresque", read.PostcardType.Series!.Name);
        Assert.Equal("Neurdein", read.PostcardType.Publisher!.Name);

        // The replacement becomes the card's only image, as the single image below shows.
        await collection.ReplaceImageAsync(id, new PostcardImage { Face = PostcardFace.Front, LocalPath = "better.jpg" });
        // The whole card is replaced by the given object. PurchasePrice is not set here, so it
        // ends up null, and the type switches to the harbour.
        await collection.UpdateAsync(new CollectionPostcard { Id = id, PostcardTypeId = s.Harbour.Id, InventoryNumber = "CP-0009", IsUsed = true });
        // A card with an unknown id is ignored; afterwards there is still one card.
        await collection.UpdateAsync(new CollectionPostcard { InventoryNumber = "nobody" });

        var all = await Seed.Collection(data).GetAllAsync();
        var updated = Assert.Single(all);
        Assert.Equal("CP-0009", updated.InventoryNumber);
        Assert.True(updated.IsUsed);
        Assert.Null(updated.PurchasePrice);
        Assert.Equal("Le port de Caen", updated.PostcardType!.Title);
        Assert.Equal("better.jpg", Assert.Single(updated.Images).LocalPath);

        await collection.DeleteAsync(id);
        // Deleting the same id a second time must not throw. Both the card and its image are gone
        // from the user store.
        await collection.DeleteAsync(id);
        using var user = data.User();
        Assert.Empty(user.CollectionPostcards);
        Assert.Empty(user.PostcardImages);
    }

    [Fact]
    public async Task ConditionsCustomTypesAndTheUnidentifiedAndForSaleLists()
    {
        using var data = new TestData();
        var collection = Seed.Collection(data);
        var sold = await collection.AddAsync(new CollectionPostcard { InventoryNumber = "CP-0001", IsForTrade = true });
        var unknown = await collection.AddAsync(new CollectionPostcard { InventoryNumber = "CP-0002", IsUnidentified = true });

        // Each call replaces the whole set, so after the second call only "stain" remains. kept
        // carries another new card in its navigation property, yet it is stored under sold.
        await collection.SetConditionAssessmentsAsync(sold, [new ConditionAssessment { Defect = "corner" }, new ConditionAssessment { Defect = "crease" }]);
        var kept = new ConditionAssessment { Defect = "stain", CollectionPostcard = new CollectionPostcard() };
        await collection.SetConditionAssessmentsAsync(sold, [kept]);
        Assert.Equal("stain", Assert.Single((await Seed.Collection(data).GetByIdAsync(sold))!.ConditionAssessments).Defect);

        // Upserting without an id creates the type and returns its id. Upserting the fetched type
        // again keeps that id and saves the new title.
        var typeId = await collection.UpsertCustomTypeAsync(new CustomPostcardType { Title = "Lavoir", PlaceText = "Bayeux" });
        var created = (await collection.GetCustomTypeAsync(typeId))!;
        created.Title = "Le lavoir";
        Assert.Equal(typeId, await Seed.Collection(data).UpsertCustomTypeAsync(created));
        var custom = await Seed.Collection(data).GetCustomTypeAsync(typeId);
        Assert.Equal(("Le lavoir", "Bayeux"), (custom!.Title, custom.PlaceText));
        // An unknown id gives null.
        Assert.Null(await collection.GetCustomTypeAsync(Guid.NewGuid()));

        // IsUnidentified puts the second card in the unidentified list; IsForTrade puts the first
        // in the for-sale list.
        Assert.Equal(unknown, Assert.Single(await collection.GetUnidentifiedAsync()).Id);
        Assert.Equal(sold, Assert.Single(await collection.GetForSaleAsync()).Id);
    }

    [Fact]
    public async Task SuggestedInventoryNumbersAreNeverInUse()
    {
        using var data = new TestData();
        var collection = Seed.Collection(data);
        // An empty collection starts at CP-0001.
        Assert.Equal("CP-0001", await collection.SuggestInventoryNumberAsync());
        var first = await collection.AddAsync(new CollectionPostcard { InventoryNumber = await collection.SuggestInventoryNumberAsync() });
        await collection.AddAsync(new CollectionPostcard { InventoryNumber = await collection.SuggestInventoryNumberAsync() });
        Assert.Equal("CP-0003", await collection.SuggestInventoryNumberAsync());

        await collection.DeleteAsync(first);
        // After CP-0001 is deleted the suggestion stays CP-0003 rather than count + 1 = CP-0002,
        // so a freed number is not offered again.
        Assert.Equal("CP-0003", await collection.SuggestInventoryNumberAsync());
    }

    [Fact]
    public async Task CollectionFilterNarrowsByTypeCriteriaFlagsAndPrice()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        // Builds the search table so that Query filters can match text.
        Seed.SearchTable(data.Catalog());
        var collection = Seed.Collection(data);
        var abbey = await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Abbey.Id, PurchasePrice = 2m, IsFavorite = true });
        var harbour = await collection.AddAsync(new CollectionPostcard { PostcardTypeId = s.Harbour.Id, PurchasePrice = 12m, IsUsed = true });
        var unknown = await collection.AddAsync(new CollectionPostcard { IsUnidentified = true });
        var filter = new PostcardFilterService(data.Catalog(), data.User(), new PostcardSearchService(data.Catalog()), new PostcardTypeResolver(data.Catalog()));

        async Task<Guid[]> Ids(PostcardFilter f) => (await filter.FilterCollectionAsync(f)).Select(c => c.Id).Order().ToArray();

        // Scope Collection alone returns all three cards, the unidentified one included.
        Assert.Equal(new[] { abbey, harbour, unknown }.Order(), await Ids(new PostcardFilter { Scope = FilterScope.Collection }));
        Assert.Equal([unknown], await Ids(new PostcardFilter { IsUnidentified = true }));
        // "port" matches only the harbour's type. The unidentified card has no type and drops out.
        Assert.Equal([harbour], await Ids(new PostcardFilter { Query = "port" }));
        Assert.Empty(await Ids(new PostcardFilter { Query = "colosseo" }));
        // The region matches through the type's place; IsUsed = false then excludes the harbour.
        Assert.Equal([abbey], await Ids(new PostcardFilter { RegionId = s.Normandie.Id, IsUsed = false }));
        // Price bounds read PurchasePrice: 2 is within PriceMax 5, and only 12 passes PriceMin 5.
        Assert.Equal([abbey], await Ids(new PostcardFilter { IsFavorite = true, PriceMax = 5m }));
        Assert.Equal([harbour], await Ids(new PostcardFilter { PriceMin = 5m }));
        // The Era filter applies to the card's catalogue type.
        Assert.Equal("Le port de Caen", (await filter.FilterCollectionAsync(new PostcardFilter { Era = PostcardEra.Interwar })).Single().PostcardType!.Title);
    }

    [Fact]
    public async Task CsvExportWritesEveryCardWithItsTypeAndSeries()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var collection = Seed.Collection(data);
        await collection.AddAsync(new CollectionPostcard
        {
            PostcardTypeId = s.Abbey.Id, InventoryNumber = "CP-0001", PurchasePrice = 2.5m,
            PostmarkDate = new DateOnly(1907, 8, 14), Notes = "dit \"rare\", coin plié",
        });
        await collection.AddAsync(new CollectionPostcard { InventoryNumber = "CP-0002" });
        var path = Path.Combine(data.Root, "export.csv");

        await new CsvExportService(collection).ExportCollectionCsvAsync(path);

        var lines = File.ReadAllLines(path);
        // One header line plus one line per card.
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("Inventaire,Titre,", lines[0]);
        var abbey = lines.Single(l => l.StartsWith("\"CP-0001\""));
        // Text fields are quoted, the back type is written as its enum name, a false flag as
        // unquoted "non", and the postmark date as yyyy-MM-dd.
        Assert.Contains(",\"Neurdein\",\"Caen\",\"Caen pittoresque\",\"12\",\"vers 1905\",\"DividedBack\",non,1907-08-14,", abbey);
        // The price uses a dot as decimal separator, and quotes inside the notes are doubled
        // inside a quoted field.
        Assert.EndsWith(",2.5,,,,,non,\"dit \"\"rare\"\", coin plié\"", abbey);
        // A card without a type leaves all the type columns empty.
        Assert.StartsWith("\"CP-0002\",,,,,,,,,non,", lines.Single(l => l.StartsWith("\"CP-0002\"")));
    }
}
