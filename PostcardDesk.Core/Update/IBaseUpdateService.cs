/*
 * Base update contract: InstalledVersion gives the current version, and CheckAsync may return null
 * or info that can be downloaded, staged or postponed.
 */
namespace PostcardDesk.Core.Update;

public interface IBaseUpdateService
{
    string InstalledVersion { get; }
    Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default);
    Task DownloadAndStageAsync(BaseUpdateInfo info, IProgress<double>? progress, CancellationToken ct = default);
    void Postpone(BaseUpdateInfo info);
}
