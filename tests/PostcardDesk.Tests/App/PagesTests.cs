/*
 * Exercises the remaining pages through the program's own service provider. Each test builds a
 * Root, whose constructor writes the catalogue and a settings file with the language already
 * chosen, then builds and starts the program. The test adds cards or wishlist entries through
 * services, resolves the page view model, and polls until its asynchronous load shows. Tests that
 * open dialogs or pickers first make a window the dialog owner through Owner and queue the picked
 * path in ChosenFilePicker.Next. The update test also runs a local HTTP server, points the program
 * at it through environment variables and restores them afterwards.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Interfaces;
using PostcardDesk.Infrastructure;
using PostcardDesk.Stubs;

namespace PostcardDesk.Tests.App;

/// <summary>
/// The wishlist, identify, statistics, exchanges, import/export and settings pages through the
/// program's own service provider, on a data root holding the stand-in catalogue (stubs/catalog).
/// </summary>
public class PagesTests
{
    /// <summary>
    /// Three distinct type ids from the loaded catalogue, used as linked types.
    /// </summary>
    private static readonly Guid Fecamp = Guid.Parse("70000000-0000-4000-8000-000000000001");
    private static readonly Guid Etretat = Guid.Parse("70000000-0000-4000-8000-000000000002");
    private static readonly Guid Honfleur = Guid.Parse("70000000-0000-4000-8000-000000000003");

    /// <summary>A data root with the stand-in catalogue loaded as the README says, French chosen, started as the program starts.</summary>
    private sealed class Root : IDisposable
    {
        /// <summary>
        /// Created once per Root; Paths derives every data location from it.
        /// </summary>
        public string Path { get; } = Directory.CreateTempSubdirectory("postcarddesk-pages-").FullName;
        public ServiceProvider Sp { get; }
        public AppPaths Paths { get; }

        public Root()
        {
            Paths = new AppPaths(Path);
            // Only the data directory is created here, before the catalogue and the settings file
            // are written into it.
            Directory.CreateDirectory(Paths.DataDir);
            TestData.LoadCatalogStub(Paths.CatalogDatabase, Paths.ReferenceImagesDir);
            // Written before the provider is built, so the program starts with the language
            // already chosen.
            File.WriteAllText(Paths.SettingsFile, """{ "LanguageChosen": true }""");
            Sp = CompositionRoot.Build(Paths);
            // A constructor cannot await, so start is waited on synchronously.
            CompositionRoot.StartAsync(Sp).GetAwaiter().GetResult();
        }

        public T Get<T>() where T : notnull => Sp.GetRequiredService<T>();

        public Task<Guid> AddCard(CollectionPostcard card) => Get<ICollectionService>().AddAsync(card);

        public void Dispose()
        {
            Sp.Dispose();
            SqliteConnection.ClearAllPools();
            // A delete that fails because a file is still locked is ignored rather than failing
            // the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    /// <summary>Waits, letting the UI thread run, until a page's fire-and-forget load shows.</summary>
    private static async Task Until(Func<bool> done)
    {
        // Polls up to 250 times at 20 ms, about five seconds, and the final assert fails the test
        // if done never held.
        for (var i = 0; i < 250 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    [AvaloniaFact]
    public void EachPageShowsInItsOwnView()
    {
        // Every page except the placeholder is resolved from the provider; the placeholder is
        // built directly with a key.
        using var root = new Root();
        var pages = new (object Page, Type View)[]
        {
            (root.Get<WishlistViewModel>(), typeof(WishlistView)), (root.Get<IdentifyViewModel>(), typeof(IdentifyView)),
            (root.Get<StatisticsViewModel>(), typeof(StatisticsView)), (root.Get<ExchangesViewModel>(), typeof(ExchangesView)),
            (root.Get<ImportExportViewModel>(), typeof(ImportExportView)), (root.Get<SettingsViewModel>(), typeof(SettingsView)),
            (new PlaceholderViewModel("elsewhere"), typeof(PlaceholderView)),
        };
        foreach (var (page, view) in pages)
        {
            // The page host of the main window is a ContentControl; the App's view locator picks the view.
            var window = new Window { Content = page };
            window.Show();
            // Passes when some descendant has exactly the expected view type; a subclass would not
            // match.
            Assert.Contains(window.GetVisualDescendants(), v => v.GetType() == view);
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task Wishlist_RemoveTakesTheTypeOffTheListAndTheStore()
    {
        using var root = new Root();
        var wishlist = root.Get<IWishlistService>();
        // Two types are marked wanted before the page is resolved, so its load picks both up.
        await wishlist.SetWantedAsync(Fecamp, true);
        await wishlist.SetWantedAsync(Etretat, true);
        var page = root.Get<WishlistViewModel>();
        await Until(() => page.Items.Count == 2);
        // Each item's image path must resolve, through the static ImagePathResolver, to a file
        // that exists.
        Assert.All(page.Items, i => Assert.True(File.Exists(ImagePathResolver.Resolve(i.ImagePath))));

        // Remove takes the item as its parameter. The page list, the summary and the stored wanted
        // ids must all change together.
        await page.RemoveCommand.ExecuteAsync(page.Items.First(i => i.Id == Fecamp));

        Assert.Equal([Etretat], page.Items.Select(i => i.Id));
        Assert.Equal(L.F("WishSummary", 1), page.Summary);
        Assert.Equal(new[] { Etretat }, await wishlist.GetWantedIdsAsync());
    }

    [AvaloniaFact]
    public async Task Identify_ListsOnlyTheUnidentifiedCards()
    {
        using var root = new Root();
        await root.AddCard(new CollectionPostcard { PostcardTypeId = Fecamp, InventoryNumber = "NUM-1" });
        // Only this card, marked unidentified and with no type, should be listed; the linked card
        // is left out.
        var unknown = await root.AddCard(new CollectionPostcard { InventoryNumber = "NUM-2", IsUnidentified = true });
        var page = root.Get<IdentifyViewModel>();
        await Until(() => !page.IsEmpty);

        var item = Assert.Single(page.Items);
        // An unidentified card takes the localized to-identify label as its title.
        Assert.Equal((unknown, L.T("CardToIdentify")), (item.Id, item.Title));
        Assert.Equal(L.F("IdentSummary", 1), page.Summary);
    }

    [AvaloniaFact]
    public async Task Statistics_FiguresBarsAndSpendingByYear_CountADatedCardWithoutPriceAsNothingSpent()
    {
        using var root = new Root();
        // Worked figures: prices 12 + 3 give 15 €, and the only estimate gives 30 €. The dated
        // cards fall in 2023 (12 €) and 2024 (no price, so 0 €), and the Honfleur card has no
        // date, so it adds no year bar.
        await root.AddCard(new CollectionPostcard
        {
            PostcardTypeId = Fecamp, PurchasePrice = 12m, PurchaseDate = new DateOnly(2023, 5, 2), EstimatedValue = 30m,
            OverallGrade = PostcardGrade.Good,
        });
        await root.AddCard(new CollectionPostcard { PostcardTypeId = Etretat, PurchaseDate = new DateOnly(2024, 1, 9) });
        await root.AddCard(new CollectionPostcard { PostcardTypeId = Honfleur, PurchasePrice = 3m });
        var page = root.Get<StatisticsViewModel>();
        await Until(() => page.ExpensesByYear.Count > 0);

        // 12 is the catalogue's entry count, not a collection figure.
        Assert.Equal(("3", "15 €", "30 €", "12"), (page.CollectionCount, page.PurchaseTotal, page.EstimatedTotal, page.CatalogueCount));
        // 2023 holds all 12 € spent, giving its bar 100, while 2024's bar is 0.
        Assert.Equal([("2023", "12 €", 100.0), ("2024", "0 €", 0.0)],
            page.ExpensesByYear.Select(b => (b.Label, b.ValueText, b.Percent)));
        Assert.Equal(3, page.ByPlace.Count);
        Assert.Equal(3, page.ByPeriod.Sum(s => s.Count));
        // The two cards without a grade show as unrated under Unknown, listed before Good.
        Assert.Equal([CatalogTerms.GradeOrUnrated(PostcardGrade.Unknown), CatalogTerms.GradeOrUnrated(PostcardGrade.Good)],
            page.ByGrade.Select(b => b.Label));
    }

    [AvaloniaFact]
    public async Task Exchanges_ListsTheCardsForSaleTradeOrDuplicateOnly()
    {
        using var root = new Root();
        // Only this card has a sale flag; the plain card added next must not appear.
        var forSale = await root.AddCard(new CollectionPostcard { PostcardTypeId = Fecamp, IsForSale = true });
        await root.AddCard(new CollectionPostcard { PostcardTypeId = Etretat });
        var page = root.Get<ExchangesViewModel>();
        await Until(() => !page.IsEmpty);

        Assert.Equal([forSale], page.Items.Select(i => i.Id));
        Assert.Equal(L.F("ExchSummary", 1), page.Summary);
    }

    /// <summary>The main window as the dialogs' owner, with the stand-in file pickers.</summary>
    private static Window Owner(Root root)
    {
        // The pickers are installed before the window shows. The dialog service gets the window,
        // so confirmations appear among its owned windows.
        var window = new Window();
        ChosenFilePicker.Install(window);
        window.Show();
        root.Get<DialogService>().SetOwner(window);
        return window;
    }

    [AvaloniaFact]
    public async Task ImportExport_RestoreFromTheChosenBackupAsksFirstAndOnConfirmBringsBackADeletedCard()
    {
        using var root = new Root();
        var card = await root.AddCard(new CollectionPostcard { PostcardTypeId = Fecamp, InventoryNumber = "NUM-7" });
        var page = root.Get<ImportExportViewModel>();

        // Backup writes one zip into the backups folder and reports its path in Status.
        await page.BackupCommand.ExecuteAsync(null);
        var zip = Assert.Single(Directory.GetFiles(root.Paths.BackupsDir, "*.zip"));
        Assert.Equal(L.F("DashBackupCreated", zip), page.Status);
        // The card is deleted so that a restore can be seen to bring it back.
        await root.Get<ICollectionService>().DeleteAsync(card);
        Assert.Empty(await root.Get<ICollectionService>().GetAllAsync());

        var window = Owner(root);
        async Task RestoreAnswering(string button)
        {
            // Queued before each restore, so the open picker returns this backup every time.
            ChosenFilePicker.Next = zip;
            // Not awaited yet, because the command stops on the confirmation dialog until a button
            // is clicked.
            var restore = page.RestoreCommand.ExecuteAsync(null);
            await Until(() => window.OwnedWindows.Count == 1);
            window.OwnedWindows[0].GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, L.T(button)))
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await restore;
        }
        // The window closes in finally even when a step fails, so no dialog owner outlives the
        // test.
        try
        {
            await RestoreAnswering("CommonCancel");
            // Cancel leaves the collection empty.
            Assert.Empty(await root.Get<ICollectionService>().GetAllAsync());
            await RestoreAnswering("DlgConfirm");
        }
        finally { window.Close(); }

        // Status is the restored message with a period appended.
        Assert.Equal(L.T("IoRestored") + ".", page.Status);
        Assert.Equal("NUM-7", Assert.Single(await root.Get<ICollectionService>().GetAllAsync()).InventoryNumber);
    }

    [AvaloniaFact]
    public async Task ImportExport_CsvExportWritesAHeaderAndOneRowPerCardWhereTheDialogSays()
    {
        using var root = new Root();
        await root.AddCard(new CollectionPostcard { PostcardTypeId = Fecamp, InventoryNumber = "NUM-1", PurchasePrice = 12.5m });
        await root.AddCard(new CollectionPostcard { InventoryNumber = "NUM-2", IsUnidentified = true });
        var target = System.IO.Path.Combine(root.Path, "export", "cards.csv");
        // The export folder is created up front, before the picker hands out the path inside it.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
        var page = root.Get<ImportExportViewModel>();

        var window = Owner(root);
        ChosenFilePicker.Next = target;
        try { await page.ExportCsvCommand.ExecuteAsync(null); }
        finally { window.Close(); }

        var lines = File.ReadAllLines(target);
        // A header plus one row for each card.
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("Inventaire,Titre", lines[0]);
        // Text fields are quoted, while the 12.5 price is written with a point and unquoted
        // between commas.
        Assert.Contains(lines, l => l.StartsWith("\"NUM-1\",\"Fécamp") && l.Contains(",12.5,"));
        // The unidentified card still gets a row, starting with its inventory number.
        Assert.Contains(lines, l => l.StartsWith("\"NUM-2\","));
        Assert.Equal(L.F("IoCsvCreated", target), page.Status);
    }

    private static int FreePort()
    {
        // Port 0 asks the system for a free loopback port. The probe is stopped so the HTTP server
        // below can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [AvaloniaFact]
    public async Task Settings_UpdateCheckOffersTheNewerVersionAndTheUpdateWindowRefusesAWrongChecksum()
    {
        using var root = new Root();
        var url = $"http://127.0.0.1:{FreePort()}";
        var installer = Encoding.UTF8.GetBytes("installer");
        using var host = new HttpListener();
        host.Prefixes.Add(url + "/");
        host.Start();
        // Serves the installer bytes for /setup.exe and the manifest JSON for any other path. The
        // manifest announces 0.3.0 with an installer link back to this server. The loop returns
        // once GetContextAsync throws after the listener is disposed at the end of the test.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await host.GetContextAsync(); } catch (Exception) { return; }
                var body = c.Request.Url!.AbsolutePath == "/setup.exe" ? installer : Encoding.UTF8.GetBytes(
                    $$"""{"version":"0.3.0","installerUrl":"{{url}}/setup.exe","sha256":"{{new string('0', 64)}}"}""");
                await c.Response.OutputStream.WriteAsync(body);
                c.Response.Close();
            }
        });
        // The current values are kept so the finally block can restore them for later tests.
        var endpoint = Environment.GetEnvironmentVariable("POSTCARDDESK_UPDATE_ENDPOINT");
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // Points the update check at this server's manifest.
        Environment.SetEnvironmentVariable("POSTCARDDESK_UPDATE_ENDPOINT", url + "/manifest.json");
        // The update window downloads under the local application data, kept inside the test's root.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root.Path);
        try
        {
            var page = root.Get<SettingsViewModel>();
            await page.CheckUpdateCommand.ExecuteAsync(null);
            // The check reports 0.3.0 as available and sets the flag that offers the update.
            Assert.Equal((L.F("UpdateAvailable", "0.3.0"), true), (page.UpdateStatus, page.IsUpdateAvailable));

            // Confirms that the download folder now lies under the test's root, so the download
            // stays inside the test directory.
            Assert.StartsWith(root.Path, AppUpdateInstaller.DownloadDirectory);
            // A second check fetches the manifest, which is used to build the update window's view
            // model directly.
            var manifest = (await root.Get<IUpdateService>().CheckForUpdateAsync()).Manifest!;
            using var update = new AppUpdateViewModel(manifest, root.Get<IUpdateService>(), root.Get<AppUpdateInstaller>());
            var window = new AppUpdateWindow { DataContext = update };
            window.Show();
            // Install downloads the installer and compares it with the manifest's sha256. Here the
            // status must read as verification failed, and the download folder must be left empty.
            await update.InstallCommand.ExecuteAsync(null);
            Assert.Equal(L.T("UpdateVerifyFailed"), update.Status);
            Assert.Empty(Directory.GetFiles(AppUpdateInstaller.DownloadDirectory));
            window.Close();
        }
        finally
        {
            // Restores the saved values, which may be null, so that other tests see the
            // environment as it was.
            Environment.SetEnvironmentVariable("POSTCARDDESK_UPDATE_ENDPOINT", endpoint);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }
    }

    [AvaloniaFact]
    public async Task Settings_RefusedActivationAndFailedDeactivationShowTheirMessageWithoutASuccessToast()
    {
        using var root = new Root();
        var toasts = new List<string>();
        // Every toast is recorded, so the test can show that none was raised.
        root.Get<NotificationService>().Notified += toasts.Add;
        var page = root.Get<SettingsViewModel>();
        page.ActivationEmail = "collector@example.org";
        page.ActivationKey = "PD-0000-0000";

        // Activation with this key must be refused. The key stays in its field, the page stays in
        // demo, and the license mode reads as locked.
        await page.ActivateCommand.ExecuteAsync(null);
        Assert.Equal((L.T("LicenseRefused"), "PD-0000-0000", true), (page.LicenseStatus, page.ActivationKey, page.IsDemo));
        Assert.Equal(L.T("SettingsLicenseLocked"), page.LicenseModeText);

        // Deactivation after the refused activation reports that no license is held.
        await page.DeactivateDeviceCommand.ExecuteAsync(null);
        Assert.Equal(L.T("LicenseNone"), page.LicenseStatus);
        // Neither the refused activation nor the deactivation raised a toast.
        Assert.Empty(toasts);
    }
}
