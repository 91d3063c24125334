/*
 * Tests the home page as MainWindow shows it. Home builds and starts the program on a temporary
 * root, saves settings with the language already chosen, and adds three catalogue-typed cards. It
 * then shows MainWindow with its view model and waits until the dashboard features the first of
 * the three cards. The fields _sp and _window are set by Home and read by Until, RingShows and
 * Dispose, so Home must run before the other steps. Dispose closes the window, disposes the
 * provider, clears the static image roots and the SQLite pools, and removes the root.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DeskSuite.Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Controls;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Settings;
using PostcardDesk.Infrastructure;
using PostcardDesk.Pdf;
using PostcardDesk.Stubs;
using System.Runtime.InteropServices;
using UglyToad.PdfPig;

namespace PostcardDesk.Tests.App;

/// <summary>
/// The home page in MainWindow, on the stand-in catalogue (stubs/catalog) with three cards bought on
/// 1, 2 and 3 March 2024 (Fécamp, Concarneau, Marseille; the first a favourite).
/// </summary>
public sealed class DashboardTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary root.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("postcarddesk-dash-").FullName;
    private ServiceProvider? _sp;
    private Window? _window;

    /// <summary>Loads the data root, starts as the program does and shows MainWindow on the home page.</summary>
    private async Task<MainWindowViewModel> Home()
    {
        var paths = new AppPaths(_root);
        paths.EnsureDirectories();
        TestData.LoadCatalogStub(paths.CatalogDatabase);
        _sp = CompositionRoot.Build(paths);
        // Settings are saved before start, so the started program finds the language already
        // chosen.
        _sp.GetRequiredService<ISettingsStore>().Save(new AppSettings { LanguageChosen = true });
        await CompositionRoot.StartAsync(_sp);
        var collection = _sp.GetRequiredService<ICollectionService>();
        // Each pair is a catalogue type number and a day in March 2024. The number fills the id's
        // last 12 digits, so 5 gives 70000000-0000-4000-8000-000000000005. Only the card bought on
        // day 1 is a favourite.
        foreach (var (type, day) in new[] { (1, 1), (5, 2), (8, 3) })
        {
            await collection.AddAsync(new CollectionPostcard
            {
                PostcardTypeId = Guid.Parse($"70000000-0000-4000-8000-{type:D12}"),
                PurchaseDate = new DateOnly(2024, 3, day), IsFavorite = day == 1,
            });
            await Task.Delay(5);
        }

        var main = _sp.GetRequiredService<MainWindowViewModel>();
        _window = new MainWindow { DataContext = main };
        // File pickers are replaced on this window before it shows, so a later save dialog returns
        // the path queued in ChosenFilePicker.Next.
        ChosenFilePicker.Install(_window);
        _window.Show();
        // Gives confirmation dialogs an owner window.
        _sp.GetRequiredService<DialogService>().SetOwner(_window);
        // A featured position of 1 / 3 means the home page has loaded all three cards.
        await Until(() => main.CurrentPage is DashboardViewModel { FeaturedPosition: "1 / 3" });
        return main;
    }

    private async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 250 && !done(); i++)
        {
            // Each poll also runs pending UI jobs and a layout pass, so text, class and visibility
            // checks see the current state of the window.
            Dispatcher.UIThread.RunJobs();
            _window?.UpdateLayout();
            await Task.Delay(20);
        }
        Dispatcher.UIThread.RunJobs();
        _window?.UpdateLayout();
        Assert.True(done());
    }

    /// <summary>
    /// Returns the visible texts in tree order as a list, so callers can compare sequences and
    /// index into them.
    /// </summary>
    private List<string?> Texts(Visual within) =>
        within.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();

    [AvaloniaFact]
    public async Task HomePageShowsTheFiguresRecentCardsAndPeriodLegend()
    {
        var main = await Home();
        var home = (DashboardViewModel)main.CurrentPage;
        // The view is found in MainWindow's tree, so the checks run against what is actually
        // displayed.
        var view = _window!.GetVisualDescendants().OfType<DashboardView>().Single();

        // Cards, countries, towns, favourites.
        Assert.Equal(["3", "1", "3", "1"], view.GetVisualDescendants().OfType<TextBlock>()
            .Where(t => t.Classes.Contains("statValue")).Select(t => t.Text));

        // Newest first: a tile with title and place, an activity row with the purchase date.
        var tiles = view.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains("tile")).ToList();
        // One tile per card. The first is the card bought on 3 March, showing its title and then
        // its place.
        Assert.Equal(3, tiles.Count);
        Assert.Equal(["Marseille — Le Vieux-Port et le pont transbordeur", "Marseille"], Texts(tiles[0]));
        // French shows the date as dd/MM/yyyy; 01/03/2024 belongs to the card bought on 1 March.
        Assert.Contains("Achetée le 01/03/2024", Texts(view));

        // The legend row of the largest period: colour, label, count (stand-in catalogue: 7 of 12).
        var row = view.GetVisualDescendants().OfType<Grid>()
            .Single(g => Texts(g).SequenceEqual(["Âge d'or (1900-1920)", "7"]));
        // The legend dot for that period must be filled with exactly this colour.
        Assert.Equal(Color.Parse("#86BB78"), ((ISolidColorBrush)row.GetVisualDescendants().OfType<Avalonia.Controls.Shapes.Ellipse>().Single().Fill!).Color);
        // 12 is the catalogue's total, shown elsewhere on the page.
        Assert.Contains("12", Texts(view));

        // A click on a recent tile shows that card as the featured one.
        tiles[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Tiles run newest first, so tiles[1] is the card bought on 2 March, and featuring it
        // gives position 2 / 3.
        await Until(() => home.FeaturedPosition == "2 / 3");
        Assert.Contains("Concarneau — Le retour des thoniers", Texts(view));
    }

    /// <summary>Whether the home page's donut ring, as last rendered, has a pixel of exactly this colour.</summary>
    private bool RingShows(Color colour)
    {
        // The donut's top-left corner in window coordinates locates its area in the captured
        // frame.
        var donut = _window!.GetVisualDescendants().OfType<DonutChart>().Single();
        var at = donut.TranslatePoint(default, _window)!.Value;
        // Capturing a frame needs real drawing, which HeadlessApp provides by drawing with Skia.
        using var frame = _window.CaptureRenderedFrame()!;
        using var pixels = frame.Lock();
        // Red and blue swap places between RGBA and BGRA layouts, so the expected first and third
        // bytes are chosen from the frame's format; green is second in both.
        var (first, third) = pixels.Format == PixelFormat.Rgba8888 ? (colour.R, colour.B) : (colour.B, colour.R);
        // Four bytes per pixel across the donut's width.
        var row = new byte[(int)donut.Bounds.Width * 4];
        for (var y = (int)at.Y; y < (int)(at.Y + donut.Bounds.Height); y++)
        {
            // Copies one row of the donut's area. The row starts at y times RowBytes plus the
            // donut's left edge times four bytes.
            Marshal.Copy(pixels.Address + y * pixels.RowBytes + (int)at.X * 4, row, 0, row.Length);
            // Alpha is not compared. A pixel matches only when its three colour bytes are exact,
            // with no tolerance for blended edges.
            for (var x = 0; x < row.Length; x += 4)
                if (row[x] == first && row[x + 1] == colour.G && row[x + 2] == third) return true;
        }
        return false;
    }

    [AvaloniaFact]
    public async Task ScopeSwitchShowsTheOwnedCardsOrTheCataloguesPeriodsAndPublishersAndHidesWithNoCards()
    {
        var main = await Home();
        // These local functions query the tree again on each call, so every check reads the page
        // as it is at that moment.
        DashboardView View() => _window!.GetVisualDescendants().OfType<DashboardView>().Single();
        Button Half(string key) => View().GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Localizer.Current[key]));
        List<string?> QuickStats() => Texts(View().GetVisualDescendants().OfType<Border>()
            .Single(b => b.Classes.Contains("card") && Texts(b).Contains(Localizer.Current["DashQuickStats"])));
        // The two halves of the scope switch, found by their localized labels. Records starts as
        // the accented half.
        var (records, cards) = (Half("DashCenterRecords"), Half("DashCenterCards"));
        Assert.True(cards.IsEffectivelyVisible && records.Classes.Contains("accent") && !cards.Classes.Contains("accent"));
        var catalogue = QuickStats();
        // In the catalogue scope, from the fifth text on, come the count of 12 and the largest
        // period with 7 entries.
        Assert.Equal(["12", "fiches", "Âge d'or (1900-1920)", "7"], catalogue.Skip(4).Take(4));
        // This colour is expected in the catalogue ring. All three cards fall in a single period,
        // so it must disappear in the cards scope.
        var precursor = Color.Parse("#2C7FDC");
        Assert.True(RingShows(precursor));

        // The three cards: all of the golden age, one each of three publishers.
        cards.Command!.Execute(cards.CommandParameter);
        await Until(() => cards.Classes.Contains("accent") && !records.Classes.Contains("accent"));
        var owned = QuickStats();
        Assert.Equal(["En bref", "fiches", "cartes", "Par époque", "3", "cartes", "Âge d'or (1900-1920)", "3", "Éditeurs les plus présents"], owned.Take(9));
        // Publisher rows are sorted here, so the check does not depend on the order of the three
        // publishers tied at one card each.
        Assert.Equal(["1", "1", "1", "A. Duvergier, éditeur", "Kerbiriou frères", "Maison Roustan & Fils"], owned.Skip(9).Order());
        Assert.False(RingShows(precursor));

        records.Command!.Execute(records.CommandParameter);
        await Until(() => records.Classes.Contains("accent"));
        // Switching back to records restores exactly the catalogue texts read first.
        Assert.Equal(catalogue, QuickStats());
        Assert.True(RingShows(precursor));

        // With no card left, the home page offers no switch and shows the catalogue.
        var collection = _sp!.GetRequiredService<ICollectionService>();
        // Every card is deleted. Leaving home and coming back makes the page load again from the
        // emptied collection.
        foreach (var card in await collection.GetAllAsync()) await collection.DeleteAsync(card.Id);
        main.SelectedNav = main.NavItems.First(n => n.Key == "collection");
        main.SelectedNav = main.NavItems.First(n => n.Key == "home");
        await Until(() => main.CurrentPage is DashboardViewModel { CatalogueCount: "12", IsCollectionEmpty: true });
        Assert.False(Half("DashCenterCards").IsEffectivelyVisible);
        // With no cards, the page shows the catalogue texts without the two entries at indices 1
        // and 2.
        Assert.Equal([catalogue[0], .. catalogue.Skip(3)], QuickStats());
    }

    [AvaloniaFact]
    public async Task PrintWritesTheCollectionReportWhereTheSaveDialogSays()
    {
        // The target lies inside the root, so Dispose removes it.
        var target = Path.Combine(_root, "rapport.pdf");
        var main = await Home();
        // Queued before the command runs, so the save picker returns this path.
        ChosenFilePicker.Next = target;
        var print = _window!.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Localizer.Current["DashPrint"]));
        print.Command!.Execute(print.CommandParameter);
        // The toast signals that the report has been written, so the file is opened only after it
        // appears.
        await Until(() => main.ToastMessage == "✓ " + Localizer.Current["DashReportDone"]);

        using var pdf = PdfDocument.Open(target);
        // The pages' texts are joined, so a card name is found whichever page it falls on.
        var text = string.Join(" ", pdf.GetPages().Select(p => p.Text));
        Assert.Contains("Concarneau", text);
        Assert.Contains("Marseille", text);
    }

    public void Dispose()
    {
        // The null checks cover a test that failed before Home set the fields.
        _window?.Close();
        _sp?.Dispose();
        ImagePathResolver.ImagesRoot = null;
        PostcardPdfGenerator.ImagesRoot = null;
        SqliteConnection.ClearAllPools();
        // An IOException from a file still in use is ignored rather than failing the test.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}
