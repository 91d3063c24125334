/*
 * License contract: Mode and State expose the current status, and the async operations each return
 * a LicenseResult. StateChanged notifies listeners. Refresh is the only synchronous operation.
 */
namespace PostcardDesk.Core.Licensing;

public interface ILicenseEngine
{
    LicenseMode Mode { get; }
    LicenseState State { get; }
    Task InitializeAsync(CancellationToken ct = default);
    void Refresh();
    Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default);
    Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default);
    Task<LicenseResult> ValidateAsync(CancellationToken ct = default);
    Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default);
    event EventHandler? StateChanged;
}
