using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Search;

namespace PostcardDesk.Tests.Catalog;

/// <summary>The stand-in catalogue (stubs/catalog) as the program reads it.</summary>
public class CatalogStubTests
{
    private static string Stub(string name) => Path.Combine(TestData.RepositoryRoot, "stubs", "catalog", name);

    /// <summary>Runs catalog.sql on the still empty catalog.db of the data folder.</summary>
    private static TestData Loaded()
    {
        var data = new TestData();
        try
        {
            TestData.LoadCatalogStub(data.CatalogPath);
            return data;
        }
        catch
        {
            data.Dispose();
            throw;
        }
    }

    private static List<string> Columns(string path)
    {
        using var conn = new SqliteConnection($"Data Source={path}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            SELECT m.name || '.' || p.name || ' ' || p.type || ' ' || p."notnull" FROM sqlite_master m
            JOIN pragma_table_info(m.name) p WHERE m.type = 'table' ORDER BY m.name, p.cid
            """;
        using var reader = cmd.ExecuteReader();
        var columns = new List<string>();
        while (reader.Read()) columns.Add(reader.GetString(0));
        return columns;
    }

    [Fact]
    public void ScriptBuildsEveryModelTableAndColumnSoReconcileAddsNothing()
    {
        using var data = Loaded();
        var before = Columns(data.CatalogPath);
        using (var db = data.Catalog())
        {
            foreach (var entity in db.Model.GetEntityTypes())
                foreach (var property in entity.GetProperties())
                    Assert.Contains(before, c => c.StartsWith($"{entity.GetTableName()}.{property.GetColumnName()} "));
        }
        Assert.Equal(before, Columns(data.CatalogPath));
    }

    [Fact]
    public async Task CatalogueServicePagesThroughTheTypesAndTheirImagesAreShipped()
    {
        using var data = Loaded();
        using var db = data.Catalog();
        var service = new CatalogueService(db);

        Assert.Equal(12, await service.CountAsync());
        var first = await service.GetPageAsync(0, 7);
        var second = await service.GetPageAsync(7, 7);
        Assert.Equal(7, first.Count);
        Assert.Equal(5, second.Count);
        Assert.Empty(first.Select(t => t.Id).Intersect(second.Select(t => t.Id)));
        Assert.All(first.Concat(second), t => Assert.NotNull(t.Place));

        var images = first.Concat(second).SelectMany(t => t.Images).ToList();
        Assert.NotEmpty(images);
        Assert.All(images, i => Assert.True(File.Exists(Stub(Path.Combine("images", i.LocalPath))), i.LocalPath));
    }

    [Fact]
    public async Task SearchFindsTypesByAWordOfTheirPlaceOrThemeThroughTheIndex()
    {
        using var data = Loaded();
        using var db = data.Catalog();
        var search = new PostcardSearchService(db);

        async Task<List<string>> Found(string word)
        {
            var ids = await search.SearchPostcardTypeIdsAsync(word);
            var types = await db.PostcardTypes.AsNoTracking().Where(t => ids.Contains(t.Id)).ToListAsync();
            // The word is in no title, so the title fallback would find nothing.
            Assert.DoesNotContain(await db.PostcardTypes.ToListAsync(),
                t => t.Title.Contains(word, StringComparison.OrdinalIgnoreCase));
            return types.Select(t => t.CatalogCode).Order(StringComparer.Ordinal).ToList();
        }

        // Department of Concarneau and Douarnenez.
        Assert.Equal(["PD-0005", "PD-0006", "PD-0007"], await Found("Finistère"));
        // Theme "Ports et marine", primary or linked.
        Assert.Equal(["PD-0001", "PD-0003", "PD-0005", "PD-0007", "PD-0008"], await Found("marine"));
    }
}
