/*
 * Tests the storage service over real SQLite files: creating, renaming, moving and deleting
 * locations, and assigning, ordering, moving and counting cards in them. Reads are often made
 * through a newly built service, so results come from the files and not from one context's tracked
 * state. The second test seeds the catalogue so moved cards can be checked for their resolved
 * type.
 */
using DeskSuite.Localization;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Storage;

namespace PostcardDesk.Tests.Services;

public class StorageServiceTests
{
    /// <summary>
    /// Each call builds a service with new user and catalogue contexts.
    /// </summary>
    private static StorageService Storage(TestData data) => new(data.User(), new PostcardTypeResolver(data.Catalog()));

    [Fact]
    public async Task LocationsAreCreatedRenamedMovedWithoutCyclesAndDeletedSoftly()
    {
        using var data = new TestData();
        var storage = Storage(data);
        // The surrounding spaces are trimmed, giving "Album 1" in the assertion below.
        var album = await storage.CreateAsync("  Album 1 ", StorageLocationType.Album, 100, null);
        // A blank name is stored as the localized "TraysNew" text.
        var box = await storage.CreateAsync(" ", StorageLocationType.Box, null, null);
        var sleeve = await storage.CreateAsync("Pochette", StorageLocationType.Sleeve, 4, album);
        var card = await Seed.Collection(data).AddAsync(new CollectionPostcard { InventoryNumber = "CP-0001" });
        await storage.AssignAsync(card, album, pageNumber: 2, slotNumber: 3);

        // Renaming to an empty name keeps the localized default and changes type and capacity.
        await storage.RenameAsync(box, "", StorageLocationType.Drawer, 10);
        // Album cannot move under its own child Sleeve, since that would make a cycle.
        await Assert.ThrowsAsync<InvalidOperationException>(() => storage.MoveLocationAsync(album, sleeve));
        await storage.MoveLocationAsync(sleeve, box);

        var all = await Storage(data).GetAllAsync();
        Assert.Equal(["Album 1", "Pochette", Localizer.Current["TraysNew"]], all.Select(l => l.Name));
        var moved = all.Single(l => l.Id == box);
        // Box keeps sort order 1 among the root locations after the rename.
        Assert.Equal((StorageLocationType.Drawer, 10, 1), (moved.Type, moved.Capacity, moved.SortOrder));
        // Sleeve under its new parent Box takes sort order 0.
        Assert.Equal((box, 0), (all.Single(l => l.Id == sleeve).ParentId, all.Single(l => l.Id == sleeve).SortOrder));
        Assert.Single(all.Single(l => l.Id == album).Postcards);

        await storage.DeleteAsync(album);
        await storage.DeleteAsync(box);
        // After Album and Box are deleted, Sleeve remains and is lifted to the root.
        Assert.Null(Assert.Single(await Storage(data).GetAllAsync()).ParentId);
        var unassigned = Assert.Single(await storage.GetUnassignedAsync());
        // The card from the deleted Album becomes unassigned, with page and position cleared.
        Assert.Equal((card, null, null), (unassigned.Id, unassigned.PageNumber, unassigned.StoragePosition));
    }

    [Fact]
    public async Task CardsAreAssignedReorderedMovedAndCountedAgainstCapacity()
    {
        using var data = new TestData();
        var s = Seed.Into(data.Catalog());
        var storage = Storage(data);
        var collection = Seed.Collection(data);
        var sleeve = await storage.CreateAsync("Pochette", StorageLocationType.Sleeve, 3, null);
        var box = await storage.CreateAsync("Boîte", StorageLocationType.Box, null, null);
        var cards = new List<Guid>();
        foreach (var n in new[] { "A", "B", "C", "D" })
        {
            var id = await collection.AddAsync(new CollectionPostcard { InventoryNumber = n, PostcardTypeId = s.Abbey.Id });
            cards.Add(id);
            // A, B and C fill the three-slot sleeve, and D goes into the box. All of them are on
            // page 1.
            await storage.AssignAsync(id, n == "D" ? box : sleeve, pageNumber: 1);
        }

        var capacity = await storage.GetCapacityAsync(sleeve);
        Assert.Equal((3, 3, true, 0), (capacity.Count, capacity.Capacity, capacity.IsFull, capacity.FreeSlots));
        var unknown = await storage.GetCapacityAsync(Guid.NewGuid());
        // An unknown location id gives an empty result with no capacity rather than an error.
        Assert.Equal((0, null, false), (unknown.Count, unknown.Capacity, unknown.IsFull));

        async Task<string[]> In(Guid location) =>
            (await Storage(data).GetLocationPostcardsAsync(location)).Select(c => c.InventoryNumber).ToArray();

        Assert.Equal(["A", "B", "C"], await In(sleeve));
        // The unknown id is skipped, and B, which is not listed, follows the listed cards, giving
        // C, A, B.
        await storage.ReorderAsync(sleeve, [cards[2], Guid.NewGuid(), cards[0]]);
        Assert.Equal(["C", "A", "B"], await In(sleeve));

        // Into another location: page and slot are dropped, the index is clamped.
        await storage.MovePostcardAsync(cards[1], box, targetIndex: 0);
        // Index 99 is past the end, so C goes last: B, D, C.
        await storage.MovePostcardAsync(cards[2], box, targetIndex: 99);
        Assert.Equal(["B", "D", "C"], await In(box));
        var moved = (await Storage(data).GetLocationPostcardsAsync(box)).ToList();
        Assert.Equal([null, 1, null], moved.Select(c => c.PageNumber));
        Assert.Equal([0, 1, 2], moved.Select(c => c.StoragePosition));
        // The type title comes from the catalogue database, resolved for a card stored in the user
        // database.
        Assert.Equal("L'Abbaye aux Hommes", moved[0].PostcardType!.Title);

        // Within one location the card keeps its page.
        await storage.MovePostcardAsync(cards[3], box, targetIndex: 2);
        Assert.Equal(["B", "C", "D"], await In(box));
        // D stays on page 1 because it moved within the same box.
        Assert.Equal(1, (await Storage(data).GetLocationPostcardsAsync(box))[2].PageNumber);

        await storage.UnassignAsync(cards[0]);
        Assert.Empty(await In(sleeve));
        Assert.Equal("A", Assert.Single(await storage.GetUnassignedAsync()).InventoryNumber);
    }
}
