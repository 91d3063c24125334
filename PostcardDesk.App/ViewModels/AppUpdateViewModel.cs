using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Interfaces;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Fenêtre de mise à jour : télécharge et vérifie l'installateur, puis le lance et ferme
/// l'application. Disposer annule un téléchargement en cours.
/// </summary>
public partial class AppUpdateViewModel : ViewModelBase, IDisposable
{
    private readonly UpdateManifest _manifest;
    private readonly IUpdateService _update;
    private readonly AppUpdateInstaller _installer;
    private readonly CancellationTokenSource _cts = new();

    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _status = "";
    [ObservableProperty] private bool _isBusy;

    public string Title => L.F("UpdateAvailable", _manifest.Version);

    public AppUpdateViewModel(UpdateManifest manifest, IUpdateService update, AppUpdateInstaller installer)
    {
        _manifest = manifest;
        _update = update;
        _installer = installer;
    }

    [RelayCommand]
    private async Task Install()
    {
        if (IsBusy) return;
        IsBusy = true;
        Status = L.T("UpdateDownloading");
        try
        {
            Directory.CreateDirectory(AppUpdateInstaller.DownloadDirectory);
            var path = Path.Combine(AppUpdateInstaller.DownloadDirectory,
                Path.GetFileName(new Uri(_manifest.InstallerUrl).AbsolutePath));
            if (!await _update.DownloadAndVerifyAsync(_manifest, path, new Progress<double>(p => Progress = p), _cts.Token))
            {
                Status = L.T("UpdateVerifyFailed");
                return;
            }
            _installer.InstallAndExit(path);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Status = L.F("UpdateFailed", ex.Message); }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void Later() => CloseRequested?.Invoke();

    /// <summary>Demande de fermeture (« Plus tard »).</summary>
    public event Action? CloseRequested;

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
