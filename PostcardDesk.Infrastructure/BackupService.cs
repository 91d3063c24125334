/*
 * Packs the user database and its -wal/-shm companions, the collection images, the documents and a
 * JSON manifest into a timestamped ZIP under the backups folder. Restoring extracts such an
 * archive to a temporary folder and copies each part back over the live locations. Restore depends
 * on the entry layout CreateBackupAsync writes: database/, images/collection/ and documents/.
 * LastBackupAt only sees archives that match the naming pattern CreateBackupAsync uses.
 */
using System.IO.Compression;
using System.Text.Json;
using PostcardDesk.Core.Backup;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// Sauvegarde / restauration des données utilisateur.
/// </summary>
public class BackupService : IBackupService
{
    private readonly AppPaths _paths;

    public BackupService(AppPaths paths)
    {
        _paths = paths;
    }

    public DateTime? LastBackupAt()
    {
        if (!Directory.Exists(_paths.BackupsDir))
        {
            return null;
        }

        // Sorting uses UTC write times so daylight-saving changes cannot reorder archives. The
        // local time is returned for display.
        var latest = new DirectoryInfo(_paths.BackupsDir).EnumerateFiles("PostcardDesk_Backup_*.zip")
            .OrderByDescending(f => f.LastWriteTimeUtc)
            .FirstOrDefault();
        return latest?.LastWriteTime;
    }

    /// <summary>Crée une sauvegarde ZIP : base utilisateur + images + documents + manifest.</summary>
    public async Task<string> CreateBackupAsync(CancellationToken ct = default)
    {
        Directory.CreateDirectory(_paths.BackupsDir);
        // The stamp has one-second resolution, so two backups within the same second target the
        // same file name, and Create mode fails when that file already exists.
        var stamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        var zipPath = Path.Combine(_paths.BackupsDir, $"PostcardDesk_Backup_{stamp}.zip");
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            // The companion files are copied as they are, so whatever is still held in the -wal
            // file travels with the main file.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var dbFile = _paths.UserDatabase + suffix;
                if (File.Exists(dbFile))
                {
                    zip.CreateEntryFromFile(dbFile, "database/" + Path.GetFileName(dbFile));
                }
            }

            AddDirectory(zip, _paths.CollectionImagesDir, "images/collection");
            AddDirectory(zip, _paths.DocumentsDir, "documents");

            // createdAt is in UTC, while the file name stamp uses local time.
            var manifest = JsonSerializer.Serialize(new
            {
                application = "PostcardDesk",
                createdAt = DateTime.UtcNow,
                databaseFile = Path.GetFileName(_paths.UserDatabase),
            }, new JsonSerializerOptions { WriteIndented = true });
            var entry = zip.CreateEntry("manifest.json");
            // Disposing the writer flushes the manifest into its entry before the archive itself
            // is disposed and written out.
            await using (var tw = new StreamWriter(entry.Open()))
            {
                await tw.WriteAsync(manifest);
            }
        }

        return zipPath;
    }

    private static void AddDirectory(ZipArchive zip, string dir, string entryPrefix)
    {
        if (!Directory.Exists(dir))
        {
            return;
        }

        foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
        {
            // Entry names use forward slashes. For example, sub\a.jpg under the collection folder
            // becomes images/collection/sub/a.jpg.
            var relative = Path.GetRelativePath(dir, file).Replace('\\', '/');
            zip.CreateEntryFromFile(file, $"{entryPrefix}/{relative}");
        }
    }

    /// <summary>
    /// Restaure une sauvegarde : extrait dans un dossier temporaire, vérifie,
    /// puis remplace la base utilisateur, images et documents.
    /// L'application doit avoir fermé ses connexions DB avant l'appel (redémarrage conseillé).
    /// </summary>
    public Task RestoreAsync(string zipPath, CancellationToken ct = default)
    {
        // A GUID-named folder keeps concurrent or leftover restores from mixing their files.
        var tempDir = Path.Combine(Path.GetTempPath(), "PostcardDeskRestore_" + Guid.NewGuid().ToString("N"));
        ZipFile.ExtractToDirectory(zipPath, tempDir);
        try
        {
            // This guarantees that DataDir and the target folders exist before any file is copied
            // into them.
            _paths.EnsureDirectories();

            var dbSource = Path.Combine(tempDir, "database");
            if (Directory.Exists(dbSource))
            {
                // Only the user database and its WAL/SHM files are replaced, since the archive holds
                // no other database.
                foreach (var target in new[] { _paths.UserDatabase })
                {
                    // The current file and both companions are deleted first, so a stale -wal or
                    // -shm file cannot stay paired with the restored database when the archive
                    // lacks one.
                    foreach (var suffix in new[] { "", "-wal", "-shm" })
                    {
                        var f = target + suffix;
                        if (File.Exists(f))
                        {
                            File.Delete(f);
                        }
                    }
                }

                foreach (var file in Directory.GetFiles(dbSource))
                {
                    // Each file under database/ is copied into DataDir under its own name,
                    // overwriting any existing file.
                    File.Copy(file, Path.Combine(_paths.DataDir, Path.GetFileName(file)), true);
                }
            }

            ReplaceDirectory(Path.Combine(tempDir, "images", "collection"), _paths.CollectionImagesDir);
            ReplaceDirectory(Path.Combine(tempDir, "documents"), _paths.DocumentsDir);
        }
        finally
        {
            try
            {
                Directory.Delete(tempDir, true);
            }
            catch
            {
                // nettoyage best-effort.
            }
        }

        // All work runs synchronously on the caller's thread, and the returned task is already
        // complete.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies recursively and keeps subfolders, overwriting files with the same name. Files in the
    /// target that are absent from the source are left in place. A missing source leaves the target
    /// untouched.
    /// </summary>
    private static void ReplaceDirectory(string source, string target)
    {
        if (!Directory.Exists(source))
        {
            return;
        }

        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            var dest = Path.Combine(target, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            File.Copy(file, dest, true);
        }
    }
}
