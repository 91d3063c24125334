/*
 * Covers the backup service and the catalogue update service. The restore test writes a user
 * database, a collection image, a document and two other database files. It then zips a backup,
 * changes things, restores, and checks that only the user database and the backed-up files come
 * back. The update test runs a small HttpListener on a loopback port. That listener answers a POST
 * with a JSON offer and any other request with the archive bytes, while BaseUpdateService checks,
 * downloads, verifies the checksum and unpacks. Store and Product supply a fixed licence token and
 * server address.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;
using PostcardDesk.Core.Update;
using PostcardDesk.Data;
using PostcardDesk.Infrastructure;

namespace PostcardDesk.Tests.Infrastructure;

public class BackupAndUpdateTests
{
    [Fact]
    public async Task RestoreBringsBackTheBackedUpUserDatabaseImagesAndDocuments()
    {
        using var data = new TestData();
        var paths = new AppPaths(data.Root);
        paths.EnsureDirectories();
        // Each opening reconciles the schema, so the first call creates the user database file
        // under AppPaths before anything is written to it.
        UserDbContext User()
        {
            var db = new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite($"Data Source={paths.UserDatabase}").Options);
            SchemaReconciler.Reconcile(db);
            return db;
        }
        using (var db = User())
        {
            db.CollectionPostcards.Add(new CollectionPostcard { InventoryNumber = "CP-0001" });
            db.SaveChanges();
        }
        var photo = Path.Combine(paths.CollectionImagesDir, "2024", "a.jpg");
        Directory.CreateDirectory(Path.GetDirectoryName(photo)!);
        File.WriteAllText(photo, "first");
        File.WriteAllText(Path.Combine(paths.DocumentsDir, "note.txt"), "note");
        File.WriteAllText(paths.CatalogDatabase, "catalogue");
        File.WriteAllText(paths.Database, "legacy");
        var backups = new BackupService(paths);
        Assert.Null(backups.LastBackupAt());

        // The archive holds only the user database, documents, collection images and a manifest.
        // The catalogue database and the legacy Database file are left out, as the sorted entry
        // list shows.
        var zip = await backups.CreateBackupAsync();

        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(["database/user.db", "documents/note.txt", "images/collection/2024/a.jpg", "manifest.json"],
                archive.Entries.Select(e => e.FullName).Order());
        Assert.NotNull(backups.LastBackupAt());

        using (var db = User())
        {
            db.CollectionPostcards.Add(new CollectionPostcard { InventoryNumber = "CP-0002" });
            db.SaveChanges();
        }
        File.WriteAllText(photo, "second");
        File.WriteAllText(Path.Combine(paths.CollectionImagesDir, "b.jpg"), "later");
        // Clears SQLite connection pools so no pooled connection still holds the user database
        // file open when the restore replaces it.
        SqliteConnection.ClearAllPools();

        // After the restore, CP-0002 is gone and a.jpg reads "first" again. Yet b.jpg, written
        // after the backup, is still there: restored files overwrite their current copies without
        // removing newer files.
        await backups.RestoreAsync(zip);

        using (var db = User())
            Assert.Equal("CP-0001", db.CollectionPostcards.Single().InventoryNumber);
        Assert.Equal("first", File.ReadAllText(photo));
        Assert.True(File.Exists(Path.Combine(paths.CollectionImagesDir, "b.jpg")));
        Assert.Equal("catalogue", File.ReadAllText(paths.CatalogDatabase));
        Assert.Equal("legacy", File.ReadAllText(paths.Database));     // no other database is touched
    }

    private sealed class Store(string? token) : ILicenseStore
    {
        /// <summary>
        /// A null token makes Load return null, which stands for no stored licence. Save and Clear
        /// do nothing.
        /// </summary>
        public StoredLicense? Load() => token is null ? null : new StoredLicense(token);
        public void Save(StoredLicense license) { }
        public void Clear() { }
    }

    private sealed class Product(string? server) : IProductConfigProvider
    {
        /// <summary>
        /// The server address is the fifth argument; passing null lets a test check that no request
        /// is made without a server.
        /// </summary>
        public ProductConfig Get() => new(null, 14, 0m, 2, server, []);
    }

    /// <summary>Serves the licence server's /base/download answer and the archive on 127.0.0.1.</summary>
    private sealed class Host : IDisposable
    {
        private readonly HttpListener _listener = new();
        public string Url { get; }
        public string Version = "2026.1";
        public string? Token;
        public byte[] Archive = [];

        public Host()
        {
            // Binding a listener to port 0 makes the system choose a free port. That port is read
            // back and released, and then HttpListener is started on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(Serve);
        }

        /// <summary>
        /// Loops until the listener is closed; GetContextAsync then throws and the catch ends the
        /// task. A POST records its body in Token and answers with an offer whose checksum is the
        /// uppercase hex SHA-256 of Archive. Version and Archive are read per request, so later
        /// changes show in the next answer. Any other method gets the raw archive bytes.
        /// </summary>
        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                byte[] body;
                if (ctx.Request.HttpMethod == "POST")
                {
                    Token = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                    var sha = Convert.ToHexString(SHA256.HashData(Archive));
                    body = Encoding.UTF8.GetBytes(
                        $$"""{"available": true, "version": "{{Version}}", "url": "{{Url}}catalog.zip", "checksum": "{{sha}}", "size": {{Archive.Length}}}""");
                }
                else body = Archive;
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    [Fact]
    public async Task ACatalogueUpdateIsCheckedDownloadedVerifiedAndStaged()
    {
        using var data = new TestData();
        using var host = new Host();
        var archive = new MemoryStream();
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(zip.CreateEntry("images/reference/fr/a1.jpg").Open())) w.Write("front");
            using (var w = new StreamWriter(zip.CreateEntry("catalog.db").Open())) w.Write("db");
        }
        host.Archive = archive.ToArray();
        var paths = new AppPaths(data.Root);
        // This service has both the token "tok" and the host URL. The two services built below
        // each lack one of them.
        var updates = new BaseUpdateService(paths, new Store("tok"), new Product(host.Url));

        // Without a stored licence token, or without a server, nothing is asked.
        Assert.Null(await new BaseUpdateService(paths, new Store(null), new Product(host.Url)).CheckAsync());
        Assert.Null(await new BaseUpdateService(paths, new Store("tok"), new Product(null)).CheckAsync());
        // Token is still null, which shows neither of the two checks above reached the host.
        Assert.Null(host.Token);

        var info = await updates.CheckAsync();
        Assert.Equal(("2026.1", host.Url + "catalog.zip", host.Archive.Length), (info!.Version, info.Url, info.SizeBytes));
        // Token holds the POST body, so this checks that the stored token is sent as a JSON
        // "token" field.
        Assert.Contains("\"token\":\"tok\"", host.Token);

        // A wrong checksum is refused and nothing is staged.
        await Assert.ThrowsAsync<InvalidOperationException>(() => updates.DownloadAndStageAsync(info with { Checksum = "00" }, null));
        Assert.Null(updates.InstalledVersion);
        Assert.False(File.Exists(Path.Combine(paths.DataDir, "catalog-download.zip")));

        var reported = new List<double>();
        // On success the archive is unpacked: images/reference/fr/a1.jpg ends up directly in
        // ReferenceImagesDir as a1.jpg. The last progress value is 1.0, and the installed version
        // is recorded, so a check against the same version returns null.
        await updates.DownloadAndStageAsync(info, new Progress(reported));
        Assert.Equal("front", File.ReadAllText(Path.Combine(paths.ReferenceImagesDir, "a1.jpg")));
        Assert.Equal(1.0, reported[^1]);
        Assert.Equal("2026.1", updates.InstalledVersion);
        Assert.Null(await updates.CheckAsync());

        // A newer version is offered until it is postponed.
        host.Version = "2026.2";
        // Raising the host's version makes the next check offer it; after Postpone, checks return
        // null for that offer.
        var newer = await updates.CheckAsync();
        Assert.Equal("2026.2", newer!.Version);
        updates.Postpone(newer);
        Assert.Null(await updates.CheckAsync());
    }

    private sealed class Progress(List<double> values) : IProgress<double>
    {
        /// <summary>
        /// Records every reported value in order, so the test can read the last one.
        /// </summary>
        public void Report(double value) => values.Add(value);
    }
}
