using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;

namespace PostcardDesk.App.Services;

/// <summary>
/// Tant que le poste n'est pas légitime, on garde la porte de l'accueil.
/// Si l'utilisateur quitte sans déverrouiller, l'app se ferme.
/// </summary>
public sealed class LicenseGate
{
    private readonly ILicenseEngine _license;
    private readonly IProductConfigProvider _product;
    private DispatcherTimer? _timer;
    private bool _prompting;

    public LicenseGate(ILicenseEngine license, IProductConfigProvider product)
    {
        _license = license;
        _product = product;
    }

    /// <summary>Vrai si l'accueil peut s'ouvrir. Faux = l'utilisateur a quitté.</summary>
    public async Task<bool> EnsureUnlockedAsync(Window? owner)
    {
        if (_license.State.IsUnlocked) return true;
        // While set, the monitoring handler opens no second welcome window.
        _prompting = true;
        try
        {
            var window = new LicenseWelcomeWindow { DataContext = new LicenseWelcomeViewModel(_license, _product) };
            if (owner is { IsVisible: true })
                await window.ShowDialog(owner);
            else
            {
                // Pas de fenêtre mère : on n'use pas ShowDialog sur une fenêtre orpheline
                // (les rôles natifs y sont ignorés) — on attend sa fermeture.
                var closed = new TaskCompletionSource();
                window.Closed += (_, _) => closed.TrySetResult();
                window.Show();
                await closed.Task;
            }
            // Read again after the window closes, because unlocking happens inside it.
            return _license.State.IsUnlocked;
        }
        finally { _prompting = false; }
    }

    /// <summary>Fin d'essai pendant l'usage → on coupe net ; retour → on reprend.</summary>
    public void StartMonitoring(Window? main, Action shutdown)
    {
        // Posted so that the check and any window run on the UI thread, whichever thread raises
        // the event.
        _license.StateChanged += (_, _) => Dispatcher.UIThread.Post(async () =>
        {
            // Skipped when already unlocked or when a welcome window is already open.
            if (_license.State.IsUnlocked || _prompting) return;
            if (!await EnsureUnlockedAsync(main)) shutdown();
        });
        // Refresh runs every hour while the app is open.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        _timer.Tick += (_, _) => _license.Refresh();
        _timer.Start();
        // Validation starts without being awaited.
        _ = _license.ValidateAsync();
    }
}
