/*
 * Backup contract: create a backup, restore from a zip path, and read the last backup time, which
 * can be null.
 */
namespace PostcardDesk.Core.Backup;

public interface IBackupService
{
    Task<string> CreateBackupAsync(CancellationToken ct = default);
    Task RestoreAsync(string zipPath, CancellationToken ct = default);
    DateTime? LastBackupAt();
}
