using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Infrastructure;

namespace PostcardDesk.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The licence window may be the only window: closing it must not end the program
            // before the main window shows.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            _ = StartAsync(desktop);
        }
        base.OnFrameworkInitializationCompleted();
    }

    private static async Task StartAsync(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var sp = CompositionRoot.Build(new AppPaths());
        await CompositionRoot.StartAsync(sp);
        var gate = sp.GetRequiredService<LicenseGate>();
        if (!await gate.EnsureUnlockedAsync(null))
        {
            desktop.Shutdown();
            return;
        }
        var main = new MainWindow { DataContext = sp.GetRequiredService<MainWindowViewModel>() };
        desktop.MainWindow = main;
        desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
        main.Show();
        sp.GetRequiredService<DialogService>().SetOwner(main);
        gate.StartMonitoring(main, () => desktop.Shutdown());
    }
}
