/*
 * Exercises the two Entity Framework contexts that split data between a catalogue database and a
 * user database, both created by the TestData helper. The tests check which tables each context's
 * file holds, that SchemaReconciler puts back a dropped column, which deletes cascade and which
 * null out a reference, and what DbSplitMigrator does with a legacy database file. Each test
 * builds its own TestData and disposes it at the end.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;

namespace PostcardDesk.Tests;

public class DataTests
{
    /// <summary>
    /// Reads table names straight from sqlite_master through the context's own connection, so the
    /// result shows what is really in the file rather than what the model expects. The connection
    /// is opened and closed here. The list can hold tables beyond the model, which is why callers
    /// compare it with Assert.Superset.
    /// </summary>
    private static HashSet<string> Tables(DbContext db)
    {
        var conn = db.Database.GetDbConnection();
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
        using var reader = cmd.ExecuteReader();
        var names = new HashSet<string>();
        while (reader.Read()) names.Add(reader.GetString(0));
        conn.Close();
        return names;
    }

    [Fact]
    public void Reconcile_CreatesEveryTableOfEachFileAndRestoresADroppedColumn()
    {
        using var data = new TestData();
        using (var catalog = data.Catalog())
        {
            // The 12 expected names come from the model's entity types, so adding a catalogue
            // entity changes this count. The DoesNotContain below shows that the user-side
            // CollectionPostcards table is not created in the catalogue file.
            var expected = catalog.Model.GetEntityTypes().Select(e => e.GetTableName()!).ToHashSet();
            Assert.Equal(12, expected.Count);
            Assert.Superset(expected, Tables(catalog));
            Assert.DoesNotContain("CollectionPostcards", Tables(catalog));
        }
        using (var user = data.User())
        {
            var expected = user.Model.GetEntityTypes().Select(e => e.GetTableName()!).ToHashSet();
            Assert.Equal(10, expected.Count);
            Assert.Superset(expected, Tables(user));
            Assert.DoesNotContain("PostcardTypes", Tables(user));

            // Dropping Notes with raw SQL makes the file disagree with the model. Reconcile has to
            // add the column back, or SaveChanges would fail writing Notes. The fresh context
            // below then reads "back" from it.
            user.Database.ExecuteSqlRaw("ALTER TABLE CollectionPostcards DROP COLUMN Notes");
            SchemaReconciler.Reconcile(user);
            user.CollectionPostcards.Add(new CollectionPostcard { InventoryNumber = "CP-0001", Notes = "back" });
            user.SaveChanges();
        }
        using (var user = data.User())
            Assert.Equal("back", user.CollectionPostcards.Single().Notes);
    }

    [Fact]
    public void CardsPointAtCatalogueTypesAndTypesAndCardsWithImagesDelete()
    {
        using var data = new TestData();
        var type = new PostcardType { CatalogCode = "T1", Title = "Quai" };
        type.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = "front.jpg" });
        using (var catalog = data.Catalog())
        {
            catalog.PostcardTypes.Add(type);
            catalog.SaveChanges();
        }
        using (var user = data.User())
        {
            // The card refers to the type only by PostcardTypeId, an id that comes from the other
            // database file. Removing the card must also remove its image row, as the empty
            // PostcardImages check shows.
            var card = new CollectionPostcard { PostcardTypeId = type.Id, InventoryNumber = "CP-0001" };
            card.Images.Add(new PostcardImage { Face = PostcardFace.Front, LocalPath = "photo.jpg", IsUserOwned = true });
            user.CollectionPostcards.Add(card);
            user.SaveChanges();

            user.CollectionPostcards.Remove(card);
            user.SaveChanges();
            Assert.Empty(user.PostcardImages);
        }
        using (var catalog = data.Catalog())
        {
            // The type is deleted with raw SQL, outside the change tracker. The empty
            // PostcardImages afterwards therefore comes from a database-level cascade, not from
            // EF.
            catalog.Database.ExecuteSqlInterpolated($"DELETE FROM PostcardTypes WHERE Id = {type.Id}");
            Assert.Empty(catalog.PostcardTypes);
            Assert.Empty(catalog.PostcardImages);
        }
    }

    [Fact]
    public void DeletingALocationLeavesItsCardsAndSubLocationsUnassigned()
    {
        using var data = new TestData();
        using var user = data.User();
        var box = new StorageLocation { Name = "Boîte" };
        var sleeve = new StorageLocation { Name = "Pochette", Parent = box };
        var card = new CollectionPostcard { InventoryNumber = "CP-0001", StorageLocation = box };
        user.AddRange(box, sleeve, card);
        user.SaveChanges();

        // Raw SQL removes the box in the database only. ChangeTracker.Clear drops the tracked card
        // and sleeve, which still hold the old ids, so the queries below read the nulls the
        // database set.
        user.Database.ExecuteSqlInterpolated($"DELETE FROM StorageLocations WHERE Id = {box.Id}");
        user.ChangeTracker.Clear();
        Assert.Null(user.CollectionPostcards.Single().StorageLocationId);
        Assert.Null(user.StorageLocations.Single().ParentId);
    }

    [Fact]
    public void SplitIfNeeded_MovesALoneLegacyDatabaseAsideOnly()
    {
        using var data = new TestData();
        var legacy = Path.Combine(data.Root, "postcarddesk.db");
        File.WriteAllText(legacy, "old");

        // While a user database file exists, even an empty one, SplitIfNeeded leaves the legacy
        // file where it is. After that file is deleted, the next call moves the legacy file to its
        // own name with ".legacy.bak" appended, with contents unchanged.
        File.WriteAllText(data.UserPath, "");
        DbSplitMigrator.SplitIfNeeded(legacy, data.CatalogPath, data.UserPath);
        Assert.True(File.Exists(legacy));

        File.Delete(data.UserPath);
        DbSplitMigrator.SplitIfNeeded(legacy, data.CatalogPath, data.UserPath);
        Assert.False(File.Exists(legacy));
        Assert.Equal("old", File.ReadAllText(legacy + ".legacy.bak"));
    }
}
