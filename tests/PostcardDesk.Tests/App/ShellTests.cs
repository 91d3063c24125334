/*
 * Tests that build the program's service provider over a temporary data root, start it, and drive
 * the shell through its public commands: the licence window, the menu, the language, backups, the
 * ticker, the exchanges page and an update download. Each test calls Started first, and Main when
 * it needs the shell view model; both keep what they create in fields so that Dispose can release
 * it. Until and Settle run pending Avalonia UI jobs between short delays, so that work posted to
 * the UI thread runs inside the headless test. Dispose also sets the shared translator back to
 * French and restores the four culture values captured when the test class was built, because
 * tests change them process-wide.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Interfaces;
using PostcardDesk.Core.Settings;
using PostcardDesk.Data;
using PostcardDesk.Infrastructure;
using PostcardDesk.Tests.Services;

namespace PostcardDesk.Tests.App;

/// <summary>The program's own App, composition root and start steps, behind the licence window.</summary>
public sealed class ShellTests : IDisposable
{
    private readonly TestData _data = new();
    /// <summary>
    /// Captured before any test switches language, so that Dispose can put back both the current
    /// cultures and the default-thread ones; the default-thread values can be null, and the
    /// null-forgiving operator only silences the warning.
    /// </summary>
    private readonly CultureInfo[] _cultures =
        [CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture!, CultureInfo.DefaultThreadCurrentUICulture!];
    /// <summary>
    /// Set by Started and Main and read by Dispose; both stay null when a test never calls those
    /// helpers, and Dispose allows for that.
    /// </summary>
    private ServiceProvider? _sp;
    private MainWindowViewModel? _main;

    private async Task<ServiceProvider> Started()
    {
        // The provider is stored before it is started, so Dispose still releases it if StartAsync
        // throws.
        _sp = CompositionRoot.Build(new AppPaths(_data.Root));
        await CompositionRoot.StartAsync(_sp);
        return _sp;
    }

    private MainWindowViewModel Main() => _main = _sp!.GetRequiredService<MainWindowViewModel>();

    private static async Task Until(Func<bool> done)
    {
        // At most 250 rounds of 20 ms, about five seconds, each running the queued UI jobs before
        // waiting; the assert below checks the condition once more and fails the test if it never
        // became true.
        for (var i = 0; i < 250 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(done());
    }

    /// <summary>Lets the catalogue's debounced search (180 ms) finish before the data folder goes.</summary>
    private static async Task Settle()
    {
        // Twenty rounds of 25 ms give about 500 ms, well past the 180 ms debounce; there is no
        // condition, so the full time is always spent.
        for (var i = 0; i < 20; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }

    public void Dispose()
    {
        // The shared translator and the cultures go back as they were; the shell stops following
        // the language before its services go.
        Localizer.Current.SetLanguage("fr");
        // Only a shell that the test asked for is touched, because resolving one here would create
        // it.
        if (_main is not null) _main.SelectedNav = null;
        _sp?.Dispose();
        _data.Dispose();
        (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (_cultures[0], _cultures[1]);
        (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = (_cultures[2], _cultures[3]);
    }

    [AvaloniaFact]
    public async Task LicenceGateOpensTheLicenceWindowAndQuitAnswersFalse()
    {
        var sp = await Started();
        var opened = new List<Window>();
        // The class handler records every window opened while it is registered; disposing the
        // subscription at the end of the test removes it.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));

        // Not awaited: the gate's task must stay pending while its window is open, which the
        // IsCompleted check confirms.
        var unlocked = sp.GetRequiredService<LicenseGate>().EnsureUnlockedAsync(null);
        var window = Assert.IsType<LicenseWelcomeWindow>(Assert.Single(opened));
        Assert.False(unlocked.IsCompleted);

        // Activation goes to the refusing server and leaves the window open, with its message.
        var vm = Assert.IsType<LicenseWelcomeViewModel>(window.DataContext);
        vm.Email = "anne@example.org";
        vm.LicenseKey = "KEY";
        await vm.ActivateCommand.ExecuteAsync(null);
        Assert.True(vm.StatusFailed);
        Assert.True(window.IsVisible);

        // The Quit button is found by its bound command rather than by its text, so its label does
        // not matter; focusing it and pressing Enter presses it through keyboard input.
        var quit = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == vm.QuitCommand);
        quit.Focus();
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        // The gate is awaited only now, after quitting, which completes it with false and hides
        // the window.
        Assert.False(await unlocked);
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public async Task MenuOpensEveryPageAndFollowsPagesOpenedOtherwise()
    {
        await Started();
        var main = Main();
        var pages = new Dictionary<string, Type>
        {
            ["home"] = typeof(DashboardViewModel), ["collection"] = typeof(CollectionViewModel),
            ["catalogue"] = typeof(CatalogueViewModel), ["favorites"] = typeof(WishlistViewModel),
            ["identify"] = typeof(IdentifyViewModel), ["trays"] = typeof(TraysViewModel),
            ["stats"] = typeof(StatisticsViewModel), ["exchanges"] = typeof(ExchangesViewModel),
            ["importexport"] = typeof(ImportExportViewModel), ["settings"] = typeof(SettingsViewModel),
        };
        // The menu must offer exactly these keys, in the order they are listed above.
        Assert.Equal(pages.Keys, main.NavItems.Select(n => n.Key));
        Assert.IsType<DashboardViewModel>(main.CurrentPage);
        // Walking the items in reverse makes the first selection, settings, a change away from the
        // home page that is already shown.
        foreach (var item in main.NavItems.Reverse())
        {
            main.SelectedNav = item;
            Assert.IsType(pages[item.Key], main.CurrentPage);
        }

        // Pages opened by search or add card move the menu; the old item then navigates again.
        main.SearchText = "port";
        main.SearchCommand.Execute(null);
        Assert.Equal(("port", "catalogue"), (Assert.IsType<CatalogueViewModel>(main.CurrentPage).Query, main.SelectedNav?.Key));
        main.AddCardCommand.Execute(null);
        Assert.IsType<CollectionPostcardEditViewModel>(main.CurrentPage);
        Assert.Null(main.SelectedNav);
        // Going by the asserted order, index 1 is the collection item.
        main.SelectedNav = main.NavItems[1];
        Assert.IsType<CollectionViewModel>(main.CurrentPage);

        // The window's page host finds the page's view by name.
        main.OpenSettingsCommand.Execute(null);
        // The settings view exists in the visual tree only after the window is shown.
        var window = new MainWindow { DataContext = main };
        window.Show();
        Assert.Single(window.GetVisualDescendants().OfType<SettingsView>());
        window.Close();
        // The search above started the catalogue's debounced search, which must end before the
        // data folder is removed.
        await Settle();
    }

    [AvaloniaFact]
    public async Task LanguageSwitchRelabelsTheMenu()
    {
        await Started();
        var main = Main();
        // French is chosen first, so the switch to English below is a real change that raises the
        // label's property change.
        main.SelectedLanguage = main.Languages.Single(l => l.Code == "fr");
        var home = main.NavItems[0];
        var french = home.Label;
        var raised = new List<string?>();
        home.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        main.SelectedLanguage = main.Languages.Single(l => l.Code == "en");
        Assert.Equal("en", Localizer.Current.Language);
        Assert.Contains(nameof(NavItem.Label), raised);
        Assert.NotEqual(french, home.Label);
        Assert.Equal(L.T("NavHome"), home.Label);
        // The chosen language is also written to the settings store.
        Assert.Equal("en", _sp!.GetRequiredService<ISettingsStore>().Load().Language);
    }

    [AvaloniaFact]
    public async Task SaveNowWritesABackup_OrSaysWhyItCouldNot()
    {
        var sp = await Started();
        var main = Main();
        var backups = sp.GetRequiredService<AppPaths>().BackupsDir;

        // A backup that cannot be written says so, in the status and a toast.
        Directory.CreateDirectory(backups);
        Directory.Delete(backups);
        File.WriteAllText(backups, "not a folder");
        await main.SaveNowCommand.ExecuteAsync(null);
        // The message is formatted with an empty reason and compared with StartsWith, so any error
        // text that follows the fixed part is ignored.
        Assert.StartsWith(L.F("SettingsBackupFailed", ""), main.SaveStatus);
        Assert.Equal(main.SaveStatus, main.ToastMessage);
        // Once the file is removed, the second attempt can create the folder and write the zip.
        File.Delete(backups);

        await main.SaveNowCommand.ExecuteAsync(null);
        var backup = Assert.Single(Directory.GetFiles(backups, "*.zip"));
        Assert.EndsWith(Path.GetFileName(backup), main.SaveStatus);
        Assert.True(main.IsToastVisible);
    }

    [AvaloniaFact]
    public async Task TickerShowsFactsFromTheDatabasesAndOpensTheirPages()
    {
        var sp = await Started();
        var seed = Seed.Into(sp.GetRequiredService<CatalogDbContext>());
        var collection = sp.GetRequiredService<ICollectionService>();
        // Two copies of one seeded card type, which the collection fact below counts as 2 cards of
        // 1 type.
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = seed.Abbey.Id });
        await collection.AddAsync(new CollectionPostcard { PostcardTypeId = seed.Abbey.Id });
        var main = Main();
        // The ticker fills after the shell is built, so the test polls until the first items
        // appear.
        await Until(() => main.TickerItems.Count > 0);

        var churches = Core.CatalogTerms.Theme(seed.Churches.Name, seed.Churches.NameEn);
        var texts = main.TickerItems.Select(i => i.Text).ToList();
        Assert.Equal(L.F("TickerCatalogue", 4), texts[0]);
        Assert.Equal(L.F("TickerCollection", 2, 1), texts[1]);
        Assert.Contains(L.F("TickerTheme", churches, 1, 1), texts);
        Assert.Contains(L.F("TickerOldest", "Roma, il Colosseo", 1899), texts);
        // No backup has been made yet, so the last fact says a backup has never been made.
        Assert.Equal(L.T("TickerBackupNever"), texts[^1]);

        // The theme fact opens the catalogue (menu in step), the oldest card its record, the
        // collection fact the collection.
        main.TickerItems.Single(i => i.Text == L.F("TickerTheme", churches, 1, 1)).OpenCommand.Execute(null);
        Assert.Equal("catalogue", main.SelectedNav?.Key);
        Assert.IsType<CatalogueViewModel>(main.CurrentPage);
        main.TickerItems.Single(i => i.Text == L.F("TickerOldest", "Roma, il Colosseo", 1899)).OpenCommand.Execute(null);
        Assert.IsType<PostcardTypeDetailViewModel>(main.CurrentPage);
        // By the assertions above, index 1 is the collection fact.
        main.TickerItems[1].OpenCommand.Execute(null);
        Assert.IsType<CollectionViewModel>(main.CurrentPage);

        // Hiding persists in the settings.
        main.HideTickerCommand.Execute(null);
        Assert.False(main.ShowTicker);
        Assert.True(sp.GetRequiredService<ISettingsStore>().Load().TickerHidden);
        // Opening the catalogue from the theme fact started a debounced search, which must end
        // first.
        await Settle();
    }

    [AvaloniaFact]
    public async Task ExchangesListCardsForSaleTradeOrDuplicateAndOpenThem()
    {
        var sp = await Started();
        var collection = sp.GetRequiredService<ICollectionService>();
        // Four cards: one for each flag, and one with no flag, which the exchanges list must leave
        // out.
        foreach (var card in new CollectionPostcard[] { new() { IsForSale = true }, new() { IsForTrade = true }, new() { IsDuplicate = true }, new() })
            await collection.AddAsync(card);
        var main = Main();
        main.SelectedNav = main.NavItems.Single(n => n.Key == "exchanges");
        var page = Assert.IsType<ExchangesViewModel>(main.CurrentPage);
        // The page loads its list after it is opened, so the test waits for the three flagged
        // cards.
        await Until(() => page.Items.Count == 3);
        Assert.Equal(L.F("ExchSummary", 3), page.Summary);

        page.OpenCommand.Execute(page.Items[0]);
        Assert.IsType<CollectionPostcardDetailViewModel>(main.CurrentPage);
    }

    /// <summary>An update service whose download fails verification, or waits until cancelled.</summary>
    private sealed class Download(bool waits) : IUpdateService
    {
        public string? Target;
        /// <summary>
        /// Checking is never used by these tests, so it throws.
        /// </summary>
        public Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken ct = default) => throw new NotSupportedException();
        public async Task<bool> DownloadAndVerifyAsync(UpdateManifest manifest, string destinationPath, IProgress<double>? progress = null, CancellationToken ct = default)
        {
            Target = destinationPath;
            if (waits) await Task.Delay(Timeout.Infinite, ct);
            return false;
        }
    }

    /// <summary>
    /// A plain xUnit fact that needs no UI thread; XDG_DATA_HOME is pointed at the temporary root
    /// so the download folder falls under it, and it is restored in the finally block.
    /// </summary>
    [Fact]
    public async Task UpdateDownloadsIntoTheUpdatesFolderAndDisposingCancels()
    {
        var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data.Root);
        try
        {
            // The file name asserted below is the last segment of this URL.
            var manifest = new UpdateManifest("0.3.0", "http://127.0.0.1:1/installers/PostcardDesk-0.3.0-setup.exe", "00");
            var failing = new Download(false);
            using (var vm = new AppUpdateViewModel(manifest, failing, new AppUpdateInstaller()))
            {
                await vm.InstallCommand.ExecuteAsync(null);
                Assert.Equal((L.T("UpdateVerifyFailed"), false), (vm.Status, vm.IsBusy));
            }
            // The download goes to the installer's folder, under the name taken from the URL.
            Assert.Equal(Path.Combine(AppUpdateInstaller.DownloadDirectory, "PostcardDesk-0.3.0-setup.exe"), failing.Target);
            Assert.StartsWith(_data.Root, failing.Target);

            // Not in a using block: disposing it mid-install must cancel the pending download.
            var vm2 = new AppUpdateViewModel(manifest, new Download(true), new AppUpdateInstaller());
            var install = vm2.InstallCommand.ExecuteAsync(null);
            Assert.True(vm2.IsBusy);
            vm2.Dispose();
            // The ten-second bound makes a cancellation that never comes fail the test instead of
            // hanging it.
            await install.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.False(vm2.IsBusy);
        }
        finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", home); }
    }
}
