/*
 * Backs the settings screen with bindable state and commands for update checks, license
 * activation, validation and device deactivation, theme switching and backups. All license display
 * fields are rebuilt from the license engine's current state by RefreshLicense, which runs in the
 * constructor and after each license command. An update check stores any manifest it finds, and
 * the download command hands that manifest to the update prompt, so a download needs an earlier
 * successful check. User-facing text comes from the localizer L.
 */
using Avalonia;
using Avalonia.Styling;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Interfaces;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;

namespace PostcardDesk.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    private readonly IBackupService _backup;
    private readonly NotificationService _notifications;
    private readonly ILicenseEngine _license;
    private readonly ProductConfig _product;
    private readonly IUpdateService _update;
    private readonly AppUpdatePrompt _updatePrompt;
    /// <summary>
    /// Written only by CheckUpdateAsync. It is null before any check and after a check that found
    /// nothing, and DownloadUpdateAsync then does nothing.
    /// </summary>
    private UpdateManifest? _availableUpdate;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private bool _isCheckingUpdate;

    public string AppVersion { get; } = PostcardDesk.Core.AppInfo.Version;
    /// <summary>
    /// Uses three components of the assembly version, for example 1.4.2, and falls back to "0.1"
    /// when the assembly has no version.
    /// </summary>
    public string VersionText => L.F("SettingsVersion",
        typeof(SettingsViewModel).Assembly.GetName().Version?.ToString(3) ?? "0.1");
    [ObservableProperty] private string _updateStatus = "";
    [ObservableProperty] private string _backupStatus = "";
    [ObservableProperty] private bool _isFull;
    [ObservableProperty] private bool _isDemo = true;
    [ObservableProperty] private string _licenseModeText = "";
    [ObservableProperty] private string _licenseDetailText = "";
    [ObservableProperty] private string _devicesText = "";
    [ObservableProperty] private string _lastValidationText = "";
    [ObservableProperty] private string _activationEmail = "";
    [ObservableProperty] private string _activationKey = "";
    [ObservableProperty] private string _licenseStatus = "";

    // ── Home ticker ───────────────────────────────────────────────────────
    private readonly TickerService _ticker;
    [ObservableProperty] private bool _showTicker;
    /// <summary>
    /// Generated change hook that pushes the toggle into the ticker service.
    /// </summary>
    partial void OnShowTickerChanged(bool value) => _ticker.Visible = value;

    public ObservableCollection<SourceInfo> Sources { get; } =
    [
        new("Wikimedia Commons", L.T("SettingsSourceCommonsLicense"), "https://commons.wikimedia.org/"),
        new("Gallica — BnF", L.T("SettingsSourceGallicaLicense"), "https://gallica.bnf.fr/"),
        new(L.T("SettingsSourceEditorName"), L.T("SettingsSourceEditorLicense"), "")
    ];

    public SettingsViewModel(IBackupService backup, NotificationService notifications,
        ILicenseEngine license, IProductConfigProvider product, TickerService ticker,
        IUpdateService update, AppUpdatePrompt updatePrompt)
    {
        _ticker = ticker;
        // Assigns the backing field directly, so the change hook does not write the same value
        // back to the ticker during construction.
        _showTicker = ticker.Visible;
        _backup = backup; _notifications = notifications; _license = license;
        _product = product.Get();
        _update = update;
        _updatePrompt = updatePrompt;
        RefreshLicense();
    }

    // ── Update check ────────────────────────────────────────────────────
    [RelayCommand]
    private async Task CheckUpdateAsync()
    {
        // Prevents overlapping checks. The same flag lets the view show that a check is busy.
        if (IsCheckingUpdate) return;
        IsCheckingUpdate = true;
        UpdateStatus = L.T("UpdateChecking");
        try
        {
            var result = await _update.CheckForUpdateAsync();
            // Keeps the manifest only when a non-null result reports an update.
            _availableUpdate = result is { IsUpdateAvailable: true } ? result.Manifest : null;
            IsUpdateAvailable = _availableUpdate is not null;

            // Error patterns come first, so a "network" error shows the unavailable text even when
            // an update is flagged. Any other error shows its own text. A null result, or an
            // update flagged without a manifest, falls through to the up-to-date text.
            UpdateStatus = result switch
            {
                { Error: "network" } => L.T("UpdateUnavailable"),
                { Error: { } error } => L.F("UpdateFailed", error),
                { IsUpdateAvailable: true, Manifest: { } manifest } => L.F("UpdateAvailable", manifest.Version),
                _ => L.T("UpdateUpToDate"),
            };
        }
        finally
        {
            // Runs even when the check throws, so the command is usable again. The exception still
            // propagates.
            IsCheckingUpdate = false;
        }
    }

    [RelayCommand]
    private async Task DownloadUpdateAsync()
    {
        if (_availableUpdate is null) return;
        await _updatePrompt.ShowAsync(_availableUpdate);
    }

    // ── License ──────────────────────────────────────────────────────
    private void RefreshLicense()
    {
        var s = _license.State;
        // IsFull follows IsUnlocked and does not depend on Mode.
        IsFull = s.IsUnlocked;
        // Demo means anything other than Full, so a trial counts as demo even while IsFull
        // may be true.
        IsDemo = s.Mode != LicenseMode.Full;
        LicenseModeText = s.Mode switch
        {
            LicenseMode.Trial => L.F("SettingsLicenseTrial", s.TrialDaysLeft(DateTime.UtcNow) ?? 0),
            LicenseMode.Full => L.T("SettingsLicenseFull"),
            _ => L.T("SettingsLicenseLocked"),
        };
        LicenseDetailText = s.Mode == LicenseMode.Trial
            ? L.T("SettingsTrialDetail")
            : string.Join(" · ", new[] { s.LicenseType, s.Email }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // Shows a device count only when unlocked, for example "Devices 2/3".
        DevicesText = IsFull ? $"{L.T("SettingsDevices")} {s.ActiveDevices}/{s.MaxDevices}" : "";
        LastValidationText = s.LastValidationAt is { } lv
            ? L.T("SettingsLastCheck") + " " + lv.ToLocalTime().ToString("g", Localizer.Current.Culture)
            : "";
        // A blank notice leaves the last command's message in place.
        if (!string.IsNullOrWhiteSpace(s.Notice))
            LicenseStatus = s.Notice!;
    }

    [RelayCommand]
    private void BuyLicense()
    {
        // Opens the purchase URL in the system's default handler. If launching throws, the URL is
        // shown as a notification instead. Without a URL, the user is told purchase is coming
        // soon.
        var url = _product.PurchaseUrl;
        if (!string.IsNullOrWhiteSpace(url))
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch { _notifications.Notify(url); }
        else
            _notifications.Notify(L.T("SettingsPurchaseSoon"));
    }

    [RelayCommand]
    private async Task Activate()
    {
        LicenseStatus = L.T("SettingsActivating");
        var result = await _license.ActivateAsync(ActivationEmail, ActivationKey);
        LicenseStatus = result.Message;
        if (result.Success)
        {
            // Clears only the key after success, and the email is kept.
            ActivationKey = "";
            _notifications.Notify("✓ " + L.T("SettingsLicenseActivated"));
        }
        // Runs even after a failed activation, so the display matches whatever state the engine
        // now holds.
        RefreshLicense();
    }

    [RelayCommand]
    private async Task ValidateLicense()
    {
        LicenseStatus = L.T("SettingsChecking");
        var result = await _license.ValidateAsync();
        LicenseStatus = result.Message;
        RefreshLicense();
    }

    [RelayCommand]
    private async Task DeactivateDevice()
    {
        var result = await _license.DeactivateDeviceAsync();
        LicenseStatus = result.Message;
        // The notification is raised only when the deactivation succeeded; the result's own
        // message is shown in the status line either way.
        if (result.Success)
            _notifications.Notify(L.T("SettingsDeviceDeactivated"));
        RefreshLicense();
    }

    // ── Display ───────────────────────────────────────────────────────
    [RelayCommand]
    private void ToggleTheme()
    {
        if (Application.Current is { } app)
            app.RequestedThemeVariant = app.ActualThemeVariant == ThemeVariant.Dark
                ? ThemeVariant.Light : ThemeVariant.Dark;
    }

    // ── Backup ────────────────────────────────────────────────────────
    [RelayCommand]
    private async Task Backup()
    {
        BackupStatus = L.T("SettingsBackupInProgress");
        string path;
        // On failure the error is both shown in the status line and notified, and returning keeps
        // that status.
        try { path = await _backup.CreateBackupAsync(); }
        catch (Exception ex)
        {
            BackupStatus = L.F("SettingsBackupFailed", ex.Message);
            _notifications.Notify(BackupStatus);
            return;
        }
        // Shows only the backup's file name, not its full path.
        BackupStatus = L.T("SettingsLastBackup") + " " + Path.GetFileName(path);
        _notifications.Notify("✓ " + L.T("SettingsBackupSaved"));
    }
}
