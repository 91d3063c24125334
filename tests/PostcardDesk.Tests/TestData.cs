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

    /// <summary>The repository folder, the one holding PostcardDesk.sln.</summary>
    public static string RepositoryRoot { get; } = FindRepositoryRoot();

    private static string FindRepositoryRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "PostcardDesk.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("No PostcardDesk.sln above " + AppContext.BaseDirectory);
    }

    /// <summary>
    /// Loads the catalogue stand-in as the README does: stubs/catalog/catalog.sql into the still empty
    /// catalogue file and, when a folder is given, its images into that reference-images folder.
    /// </summary>
    public static void LoadCatalogStub(string catalogDatabase, string? referenceImagesDir = null)
    {
        var stub = Path.Combine(RepositoryRoot, "stubs", "catalog");
        using (var conn = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={catalogDatabase}"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = File.ReadAllText(Path.Combine(stub, "catalog.sql"));
            cmd.ExecuteNonQuery();
        }
        if (referenceImagesDir is null) return;
        Directory.CreateDirectory(referenceImagesDir);
        foreach (var image in Directory.GetFiles(Path.Combine(stub, "images")))
            File.Copy(image, Path.Combine(referenceImagesDir, Path.GetFileName(image)));
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
