/*
 * Backs three focused screens and a small option type for lists. IdentifyViewModel fills its list
 * of unidentified entries from the collection service in the background when it is built, then
 * opens the editor or detail view models it creates from the service provider.
 * ImportExportViewModel runs backup, restore and CSV export, reporting progress through Status and
 * notifications; a restore releases pooled SQLite connections first and then returns to the
 * dashboard. LicenseWelcomeViewModel sends activation, trial and revalidation requests to the
 * license engine, lets only one run at a time through IsBusy, and raises Unlocked only when the
 * engine's state reports unlocked.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Export;
using PostcardDesk.Core.Product;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Licensing;
using DeskSuite.Localization;
using L = PostcardDesk.App.Services.L;

namespace PostcardDesk.App.ViewModels;

/// <summary>Option de liste : identifiant facultatif et libellé affiché.</summary>
public sealed class LabeledOption
{
    public Guid? Id { get; }

    public string Label { get; }

    public LabeledOption(Guid? id, string label)
    {
        Id = id;
        Label = label;
    }

    /// <summary>
    /// With a plain Guid argument this exact-match overload is chosen, and it wraps the value
    /// before forwarding to the nullable constructor.
    /// </summary>
    public LabeledOption(Guid id, string label) : this(new Guid?(id), label)
    {
    }

    /// <summary>
    /// Builds an option whose Id is null, so it carries only its label.
    /// </summary>
    public static LabeledOption None(string label) => new(null, label);

    /// <summary>
    /// Returns Label so controls that show an item's string form display the label.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// Écran « J'identifie » : liste des fiches non identifiées ; l'ajout ouvre
/// une nouvelle fiche marquée non identifiée
/// (<see cref="CollectionPostcardEditViewModel.IsUnidentified"/>).
/// </summary>
public partial class IdentifyViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private string _summary = "";

    /// <summary>Fiches non identifiées.</summary>
    public ObservableCollection<CollectionListItem> Items { get; } = new();

    public IdentifyViewModel(ICollectionService collection, NavigationService navigation, IServiceProvider sp)
    {
        _collection = collection;
        _navigation = navigation;
        _sp = sp;
        // The load is not awaited, so the constructor returns with an empty list; IsEmpty starts
        // true, which keeps the empty state shown until the load ends.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var unidentified = await _collection.GetUnidentifiedAsync();
        // Clearing first makes a repeated load replace the list instead of appending to it.
        Items.Clear();
        foreach (var fiche in unidentified)
        {
            Items.Add(new CollectionListItem(fiche));
        }

        // Both values are set once after the loop, so Summary carries the final count, for example
        // 3 entries formatted through "IdentSummary".
        IsEmpty = Items.Count == 0;
        Summary = L.F("IdentSummary", Items.Count);
    }

    [RelayCommand]
    private void Add()
    {
        var vm = CollectionPostcardEditViewModel.Create(_sp);
        // The flag is set before navigating so the editor holds it from its first display.
        vm.IsUnidentified = true;
        _navigation.Navigate(vm);
    }

    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        // A null command parameter is ignored.
        if (item is null)
        {
            return;
        }

        // ActivatorUtilities resolves the detail view model's other constructor parameters from
        // the container and passes item.Id as the extra argument.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(_sp, item.Id));
    }
}

/// <summary>
/// Sauvegarde/restauration .zip et export CSV de la collection.
/// </summary>
public partial class ImportExportViewModel : ViewModelBase
{
    private readonly IBackupService _backup;
    private readonly IExportService _export;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    [ObservableProperty] private string _status = "";

    public ImportExportViewModel(
        IBackupService backup, IExportService export, DialogService dialog,
        NotificationService notifications, NavigationService navigation, IServiceProvider sp)
    {
        _backup = backup;
        _export = export;
        _dialog = dialog;
        _notifications = notifications;
        _navigation = navigation;
        _sp = sp;
    }

    [RelayCommand]
    private async Task Backup()
    {
        Status = L.T("SettingsBackupInProgress");
        string path;
        // Only backup creation is guarded here; on failure the message goes to Status and to a
        // notification, and the method stops.
        try { path = await _backup.CreateBackupAsync(); }
        catch (Exception ex)
        {
            Status = L.F("SettingsBackupFailed", ex.Message);
            _notifications.Notify(Status);
            return;
        }
        Status = L.F("DashBackupCreated", path);
        // The notification shows only the file name, while Status keeps the full path.
        _notifications.Notify("✓ " + L.T("SettingsBackupSaved") + " : " + Path.GetFileName(path));
    }

    [RelayCommand]
    private async Task Restore()
    {
        // A null path means the picker was cancelled, and nothing else happens.
        var zip = await _dialog.PickFileAsync(L.T("IoPickBackup"), L.T("IoBackupFilter"), "*.zip");
        if (zip is null)
        {
            return;
        }

        if (!await _dialog.ConfirmAsync(L.T("IoRestoreTitle"), L.T("IoRestoreMessage")))
        {
            return;
        }

        Status = L.T("IoRestoring");
        // Releases pooled SQLite connections so none keeps the database file open while
        // RestoreAsync replaces the data.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        await _backup.RestoreAsync(zip);
        _notifications.Notify("✓ " + L.T("IoRestored"));
        Status = L.T("IoRestored") + ".";
        // After a restore the dashboard is resolved from the container again.
        _navigation.Navigate(_sp.GetRequiredService<DashboardViewModel>());
    }

    [RelayCommand]
    private async Task ExportCsv()
    {
        // Suggests a default name and the csv extension; a null result means the dialog was
        // cancelled.
        var target = await _dialog.SaveFileAsync("PostcardDesk_collection", "csv", L.T("DlgCsvFile"));
        if (target is null)
        {
            return;
        }

        await _export.ExportCollectionCsvAsync(target);
        Status = L.F("IoCsvCreated", target);
        _notifications.Notify("✓ " + L.T("IoCsvDone"));
    }
}

/// <summary>
/// Écran « Activer PostcardDesk » : activation par clé de licence, demande
/// d'essai, re-validation et achat.
/// </summary>
public partial class LicenseWelcomeViewModel : ViewModelBase
{
    private readonly ILicenseEngine _license;
    private readonly ProductConfig _product;

    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _licenseKey = "";
    [ObservableProperty] private string _status = "";
    [ObservableProperty] private bool _statusFailed;
    [ObservableProperty] private string _trialEmail = "";
    [ObservableProperty] private string _trialMessage = "";
    [ObservableProperty] private bool _trialFailed;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _banner = "";
    [ObservableProperty] private bool _hasBanner;
    [ObservableProperty] private bool _canRevalidate;

    public string TrialTitle => L.F("LicTrialTitle", _product.TrialDays);

    /// <summary>
    /// Price is formatted with two decimals in the localizer's culture, so 19.9 shows as "19.90",
    /// or "19,90" in a French culture.
    /// </summary>
    public string BuyLabel => L.F("LicBuyButton", _product.Price.ToString("0.00", Localizer.Current.Culture));

    public string BuyCaption => L.F("LicBuyCaption", _product.MaxDevices);

    public LicenseWelcomeViewModel(ILicenseEngine license, IProductConfigProvider product)
    {
        _license = license;
        // Product settings are read once here and reused by the three labels above.
        _product = product.Get();
        // Both email fields start from the stored licence email, or empty when none is stored.
        Email = license.State.Email ?? "";
        TrialEmail = license.State.Email ?? "";
        RefreshBanner();
    }

    private void RefreshBanner()
    {
        var state = _license.State;
        // An expired trial takes priority over any notice; otherwise the notice is shown, or
        // nothing.
        Banner = state.TrialExpired ? L.T("LicTrialExpired") : state.Notice ?? "";
        HasBanner = Banner.Length > 0;
        // Revalidation is offered only when the trial has not expired, a notice exists and a
        // licence type is known.
        CanRevalidate = !state.TrialExpired && state.Notice is not null && state.LicenseType is not null;
    }

    [RelayCommand]
    private async Task Activate()
    {
        // IsBusy is shared by Activate, RequestTrial and Revalidate, so a call made while another
        // one is running returns at once.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        Status = L.T("LicActivating");
        StatusFailed = false;
        var result = await _license.ActivateAsync(Email, LicenseKey);
        IsBusy = false;
        Status = result.Message;
        StatusFailed = !result.Success;
        // A successful result alone is not enough; the engine's state must also report unlocked
        // before Unlocked is raised.
        if (result.Success && _license.State.IsUnlocked)
        {
            Unlocked?.Invoke();
        }
    }

    [RelayCommand]
    private async Task RequestTrial()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        TrialMessage = L.T("LicTrialSending");
        TrialFailed = false;
        var result = await _license.RequestTrialAsync(TrialEmail);
        IsBusy = false;
        TrialMessage = result.Message;
        TrialFailed = !result.Success;
        // The trial email is copied into the activation field only when that field is blank, so a
        // value the user typed is kept.
        if (result.Success && string.IsNullOrWhiteSpace(Email))
        {
            Email = TrialEmail;
        }
    }

    [RelayCommand]
    private async Task Revalidate()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        var result = await _license.ValidateAsync();
        IsBusy = false;
        // The banner is rebuilt because validation can change the trial and notice state.
        RefreshBanner();
        if (result.Success && _license.State.IsUnlocked)
        {
            Unlocked?.Invoke();
        }
        else
        {
            // This branch also runs when validation succeeds but the state is still locked,
            // showing the result message as a failure.
            Status = result.Message;
            StatusFailed = true;
        }
    }

    [RelayCommand]
    private void Buy()
    {
        if (string.IsNullOrWhiteSpace(_product.PurchaseUrl))
        {
            return;
        }

        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler.
            Process.Start(new ProcessStartInfo(_product.PurchaseUrl) { UseShellExecute = true });
        }
        catch
        {
            // Pas de navigateur disponible : rien à faire.
        }
    }

    [RelayCommand]
    private void Quit() => CloseRequested?.Invoke();

    /// <summary>Déverrouillage réussi (activation ou re-validation).</summary>
    public event Action? Unlocked;

    /// <summary>Demande de fermeture (« Quitter »).</summary>
    public event Action? CloseRequested;
}
