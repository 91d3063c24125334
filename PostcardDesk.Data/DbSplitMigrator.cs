using Microsoft.Data.Sqlite;

namespace PostcardDesk.Data;

/// <summary>
/// One-time handling of the old shared database layout before the catalog and user
/// databases are created.
/// </summary>
public static class DbSplitMigrator
{
    /// <summary>
    /// If the split DBs do not exist yet but the legacy shared DB does, rename it to a backup
    /// so that EF <c>Migrate()</c> on a fresh DB succeeds. The legacy DB is preserved with a
    /// <c>.legacy.bak</c> suffix; no data is copied automatically.
    /// </summary>
    public static void SplitIfNeeded(string oldDbPath, string catalogDbPath, string userDbPath)
    {
        if (!File.Exists(oldDbPath)) return;
        // If either split file already exists, the split has started or finished, so the legacy
        // file is left alone rather than moved a second time.
        if (File.Exists(catalogDbPath) || File.Exists(userDbPath)) return;

        // Pooled connections can keep the legacy file open, which would make the move fail.
        SqliteConnection.ClearAllPools();
        try
        {
            // With overwrite set, an earlier .legacy.bak at the same path is replaced.
            File.Move(oldDbPath, oldDbPath + ".legacy.bak", overwrite: true);
        }
        catch
        {
            // ignore — file in use, etc.
        }
    }
}
