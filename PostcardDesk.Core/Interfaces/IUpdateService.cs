/*
 * Update contract: CheckForUpdateAsync yields an UpdateCheckResult, and DownloadAndVerifyAsync
 * takes an UpdateManifest, writes to destinationPath, reports optional progress and returns a
 * bool.
 */
namespace PostcardDesk.Core.Interfaces;

public interface IUpdateService
{
    Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken cancellationToken = default);
    Task<bool> DownloadAndVerifyAsync(UpdateManifest manifest, string destinationPath,
        IProgress<double>? progress = null, CancellationToken cancellationToken = default);
}
