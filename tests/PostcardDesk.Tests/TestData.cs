using Microsoft.EntityFrameworkCore;
using PostcardDesk.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PostcardDesk.Tests;

/// <summary>A temporary data folder with the two database files, schemas made as the program makes them.</summary>
public sealed class TestData : IDisposable
{
    public string Root { get; } = Directory.CreateTempSubdirectory("postcarddesk-test-").FullName;

    public string CatalogPath => Path.Combine(Root, "catalog.db");
    public string UserPath => Path.Combine(Root, "user.db");

    public CatalogDbContext Catalog() => Reconciled(new CatalogDbContext(
        new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite($"Data Source={CatalogPath}").Options));

    public UserDbContext User() => Reconciled(new UserDbContext(
        new DbContextOptionsBuilder<UserDbContext>().UseSqlite($"Data Source={UserPath}").Options));

    private static T Reconciled<T>(T context) where T : DbContext
    {
        SchemaReconciler.Reconcile(context);
        return context;
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
