/*
 * Shows the update window for a manifest as a modal dialog over the visible main window, and hands
 * the update service and installer to its view model. The _showing flag stops a second window from
 * opening while one is already up.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core.Interfaces;

namespace PostcardDesk.App.Services;

/// <summary>Présente la fenêtre de mise à jour quand une version plus récente est signée.</summary>
public sealed class AppUpdatePrompt
{
    private readonly IUpdateService _update;
    private readonly AppUpdateInstaller _installer;
    private bool _showing;

    public AppUpdatePrompt(IUpdateService update, AppUpdateInstaller installer)
    {
        _update = update;
        _installer = installer;
    }

    public async Task ShowAsync(UpdateManifest manifest)
    {
        // Returns silently with no desktop lifetime, a hidden or missing main window, or a window
        // already shown; the manifest is dropped, not queued.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop
            || desktop.MainWindow is not { IsVisible: true } window || _showing) return;
        _showing = true;
        try
        {
            // The view model is disposed once the dialog closes.
            using var vm = new AppUpdateViewModel(manifest, _update, _installer);
            await new AppUpdateWindow { DataContext = vm }.ShowDialog(window);
        }
        finally { _showing = false; }
    }
}
