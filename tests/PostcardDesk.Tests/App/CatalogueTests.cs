using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DeskSuite.Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.App.Views;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Data;
using PostcardDesk.Infrastructure;
using PostcardDesk.Pdf;
using PostcardDesk.Stubs;
using UglyToad.PdfPig;

namespace PostcardDesk.Tests.App;

/// <summary>
/// The catalogue pages on the stand-in catalogue (stubs/catalog, twelve types) in a data folder of
/// their own, through the program's service provider, view models and views, in a window.
/// </summary>
public sealed class CatalogueTests : IDisposable
{
    private static readonly Guid Fecamp = Guid.Parse("70000000-0000-4000-8000-000000000001");
    /// <summary>
    /// A new temporary folder for each test class instance, which xUnit creates once per test, so
    /// tests never share databases or images.
    /// </summary>
    private readonly AppPaths paths = new(Directory.CreateTempSubdirectory("postcarddesk-cat-").FullName);
    private readonly ServiceProvider sp;
    /// <summary>
    /// Every view model the navigation service reports, in order; tests read the last one to see
    /// where a click led.
    /// </summary>
    private readonly List<ViewModelBase> pages = [];
    /// <summary>
    /// Every notification text, in order; tests wait for an expected text to appear here.
    /// </summary>
    private readonly List<string> toasts = [];
    private Window? window;

    public CatalogueTests()
    {
        // One fixed language, so the texts compared below don't depend on the machine's settings.
        Localizer.Current.SetLanguage("fr");
        paths.EnsureDirectories();
        TestData.LoadCatalogStub(paths.CatalogDatabase, paths.ReferenceImagesDir);

        // What the start does before any window, less the licence and the language of the machine.
        sp = CompositionRoot.Build(paths);
        // Each context is disposed right after its schema is reconciled; the views later get their
        // own from the provider.
        using (var db = sp.GetRequiredService<CatalogDbContext>()) SchemaReconciler.Reconcile(db);
        using (var db = sp.GetRequiredService<UserDbContext>()) SchemaReconciler.Reconcile(db);
        // These roots are static and shared by the whole process, so Dispose sets them back to
        // null.
        ImagePathResolver.ImagesRoot = PostcardPdfGenerator.ImagesRoot = paths.ReferenceImagesDir;
        sp.GetRequiredService<NavigationService>().Navigated += pages.Add;
        sp.GetRequiredService<NotificationService>().Notified += toasts.Add;
    }

    public void Dispose()
    {
        window?.Close();
        ChosenFilePicker.Next = null;
        ImagePathResolver.ImagesRoot = PostcardPdfGenerator.ImagesRoot = null;
        sp.Dispose();
        // Pooled SQLite connections can keep the database files open, and the recursive delete
        // below could then fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(paths.Root, true);
    }

    /// <summary>A window showing the page (a view model goes through the view locator), owner of the dialogs.</summary>
    private void Show(object page)
    {
        // Only one window is open at a time, so Find, which searches the current window, never
        // sees an older page.
        window?.Close();
        window = new Window { Width = 1400, Height = 900, Content = page };
        // Installed on each new window; a test sets ChosenFilePicker.Next before a click that asks
        // for a file.
        ChosenFilePicker.Install(window);
        // Dialogs get this window as owner, which is why the delete test finds them in
        // window.OwnedWindows.
        sp.GetRequiredService<DialogService>().SetOwner(window);
        window.Show();
    }

    private static async Task Until(Func<bool> done)
    {
        // At most 250 rounds of 20 ms, about five seconds of waiting. Each round runs pending UI
        // jobs so that bindings and continuations posted to the dispatcher can progress. The final
        // assert fails the test if the condition never became true.
        for (var i = 0; i < 250 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(done());
    }

    private IEnumerable<T> Find<T>(Visual? under = null) where T : Visual
    {
        // Pending jobs and a layout pass run first, so the tree reflects the latest view model
        // changes. Only effectively visible controls are returned, so controls of hidden panels
        // are skipped.
        Dispatcher.UIThread.RunJobs();
        window!.UpdateLayout();
        return (under ?? window).GetVisualDescendants().OfType<T>().Where(c => c.IsEffectivelyVisible);
    }

    private List<string?> Texts() => Find<TextBlock>().Select(t => t.Text).ToList();

    /// <summary>A mouse click in the middle of the control, in its own window; a menu item is chosen.</summary>
    private void Click(Control control)
    {
        if (control is MenuItem)
        {
            // The context menu is never opened here, so the item gets its click event directly
            // instead of a mouse press.
            control.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            return;
        }
        control.BringIntoView();
        // Called only for its side effect: it runs pending jobs and layout after the scroll, so
        // the bounds used below are current.
        Find<Control>();
        var top = TopLevel.GetTopLevel(control)!;
        top.UpdateLayout();
        // The control's centre, mapped into the top level's coordinates. For example, a 100×40
        // button placed at (200, 300) in the window is pressed at (250, 320).
        var at = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), top)!.Value;
        top.MouseDown(at, MouseButton.Left);
        top.MouseUp(at, MouseButton.Left);
    }

    /// <summary>Typing into the box, which has the focus.</summary>
    private void Type(TextBox box, string text)
    {
        box.Focus();
        // With the whole text selected, the typed text replaces the box's content instead of being
        // added to it.
        box.SelectAll();
        window!.KeyTextInput(text);
    }

    private Button Labelled(string key, Visual? under = null) =>
        Find<Button>(under).First(b => Equals(b.Content, L.T(key)));

    private Button Tile(PostcardTypeListItem item) =>
        Find<Button>().First(b => b.Classes.Contains("catTile") && b.DataContext == item);

    private async Task<CatalogueViewModel> Catalogue()
    {
        var vm = sp.GetRequiredService<CatalogueViewModel>();
        Show(new CatalogueView { DataContext = vm });
        await Until(() => vm.Items.Count == 12 && vm.DetailVisible);
        return vm;
    }

    [AvaloniaFact]
    public async Task CataloguePage_ListsTheTypesAsTiles_AndTheSearchBoxNarrowsThem()
    {
        var vm = await Catalogue();

        var texts = Texts();
        Assert.Contains(L.F("CatTotal", "12"), texts);
        Assert.Contains(L.F("CatShown", 12), texts);
        Assert.All(vm.Items, i => Assert.Contains(i.Title, texts));
        Assert.Contains("Fécamp, vers 1905-1910", texts);

        // The first text box of the catalogue page is its search box.
        Type(Find<TextBox>().First(), "marine");
        Assert.Equal("marine", Find<TextBox>().First().Text);
        Assert.Equal("marine", vm.Query);
        await Until(() => vm.Items.Count == 5);
        Assert.Equal(L.F("CatResultsFor", "5", "marine"), vm.ResultSummary);
        Assert.Contains(vm.ResultSummary, Texts());
        // Only the first word of each title is checked. For example, "Fécamp — Les quais et le
        // bassin" gives "Fécamp", one of the five expected places.
        Assert.All(vm.Items, i => Assert.Contains(i.Title.Split(' ')[0], new[] { "Fécamp", "Souvenir", "Concarneau", "Douarnenez", "Marseille" }));
        Assert.All(vm.Items, i => Tile(i));
    }

    [AvaloniaFact]
    public async Task FilterPanelFacet_NarrowsTheCatalogue_AndResetBringsEveryTypeBack()
    {
        var vm = await Catalogue();
        var interwar = CatalogTerms.Era(PostcardEra.Interwar);

        // Setting SelectedItem on the era combo box goes through its binding to the filter, as a
        // user's choice would.
        Find<ComboBox>().Single(c => c.ItemsSource == vm.Filters.EraOptions).SelectedItem = interwar;
        await Until(() => vm.Items.Count == 3);
        Assert.All(vm.Items, i => Assert.Equal(interwar, i.EraLabel));
        Assert.Contains(L.F("CatFiltered", "3"), Texts());
        Assert.Contains(L.F("FilterSummary", interwar), Texts());

        // The grade is a collection filter: the catalogue's panel does not offer it.
        Click(Find<Button>().Single(b => b.Command == vm.Filters.ToggleMoreFiltersCommand));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(Find<ComboBox>(), c => c.ItemsSource == vm.Filters.BackTypeOptions);
        Assert.DoesNotContain(Find<ComboBox>(), c => c.ItemsSource == vm.Filters.GradeOptions);

        Click(Labelled("FilterReset"));
        await Until(() => vm.Items.Count == 12);
        Assert.Contains(L.F("CatTotal", "12"), Texts());
    }

    [AvaloniaFact]
    public async Task TileClick_FillsTheDetailPanel_AndItsHeartTogglesTheWishlist()
    {
        var vm = await Catalogue();
        var wishlist = sp.GetRequiredService<IWishlistService>();
        var item = vm.Items.Single(i => i.Id == Fecamp);
        // The detail panel starts on another type, so the click below has a visible effect to wait
        // for.
        Assert.NotEqual(item.Title, vm.DetailTitle);

        Click(Tile(item));
        await Until(() => vm.DetailTitle == item.Title);
        Assert.True(item.IsSelected);
        Assert.Single(vm.Items, i => i.IsSelected);
        var texts = Texts();
        Assert.Contains(item.Title, texts);
        Assert.Contains("A. Duvergier, éditeur", texts);
        Assert.Contains("A.D. 112", texts);
        Assert.Contains(CatalogTerms.Era(PostcardEra.GoldenAge), texts);
        Assert.DoesNotContain(L.T("CommonNoBackScan"), texts);

        // The back of the type, then its enlarged front.
        Click(Find<Button>().Single(b => b.Command == vm.ShowVersoCommand));
        Assert.True(vm.DetailShowBack);
        Assert.Equal("pd-0001-verso.png", vm.DetailBackImagePath);
        Click(Find<Button>().Single(b => b.Classes.Contains("imgzoom")));
        Assert.True(vm.ZoomVisible);
        Assert.Equal("pd-0001-verso.png", vm.ZoomImagePath);
        Click(Find<Button>().Single(b => b.Command == vm.CloseZoomCommand));
        Assert.False(vm.ZoomVisible);

        // The heart is the only visible button inside the tile, so Single finds it.
        Click(Find<Button>(Tile(item)).Single());
        await Until(() => item.IsWanted);
        Assert.Equal([Fecamp], await wishlist.GetWantedIdsAsync());

        // The tiles that a search builds afresh keep the flag.
        Type(Find<TextBox>().First(), "marine");
        await Until(() => vm.Items.Count == 5);
        // The search builds new list items, so the type is looked up again; the old item is no
        // longer in the list.
        item = vm.Items.Single(i => i.Id == Fecamp);
        Assert.True(item.IsWanted);
        Click(Find<Button>(Tile(item)).Single());
        await Until(() => !item.IsWanted);
        Assert.Empty(await wishlist.GetWantedIdsAsync());
    }

    [AvaloniaFact]
    public async Task DeletingATypeFromItsTile_AsksFirst_CancelKeepsIt_ConfirmRemovesIt()
    {
        var vm = await Catalogue();
        var catalogue = sp.GetRequiredService<ICatalogueService>();
        var item = vm.Items.Single(i => i.Id == Fecamp);

        async Task Answer(string key)
        {
            // The first entry of the tile's context menu is the delete command.
            Click((MenuItem)Tile(item).ContextMenu!.Items[0]!);
            await Until(() => window!.OwnedWindows.Count == 1);
            var dialog = window!.OwnedWindows[0];
            Assert.Contains(L.F("CatDeleteMessage", item.Title), Find<TextBlock>(dialog).Select(t => t.Text));
            Click(Labelled(key, dialog));
            // The dialog closes once a button is clicked, so the next Answer call opens a fresh
            // one.
            await Until(() => window.OwnedWindows.Count == 0);
        }

        await Answer("CommonCancel");
        Assert.Contains(item, vm.Items);
        // The count is read from the service, so it shows what is stored, not just what the list
        // shows.
        Assert.Equal(12, await catalogue.CountAsync());

        await Answer("DlgConfirm");
        await Until(() => !vm.Items.Contains(item));
        Assert.Equal(11, await catalogue.CountAsync());
        Assert.Contains("✓ " + L.T("CatDeleted"), toasts);
    }

    [AvaloniaFact]
    public async Task FullRecord_ShowsTheTypesFields_AndExportsItAsPdf()
    {
        var vm = await Catalogue();
        Click(Tile(vm.Items.Single(i => i.Id == Fecamp)));
        await Until(() => vm.DetailTitle.StartsWith("Fécamp"));

        Click(Labelled("CommonFullRecord"));
        // The click navigates instead of showing anything, so the record's view model is taken
        // from the recorded pages and shown in a window of its own.
        var record = Assert.IsType<PostcardTypeDetailViewModel>(pages.Last());
        Show(record);
        await Until(() => !record.IsLoading);
        var texts = Texts();
        foreach (var field in new[]
        {
            "Fécamp — Les quais et le bassin", "A. Duvergier, éditeur", "Fécamp", "vers 1905-1910", "Les Côtes normandes",
            "A.D. 112", CatalogTerms.BackType(PostcardBackType.DividedBack), "9 × 14 cm", L.T("TypeNotOwned"), "Placeholder",
        })
            Assert.Contains(field, texts);

        var pdf = Path.Combine(paths.DocumentsDir, "fecamp.pdf");
        // The path the file picker will return, so the export writes to a known file in the data
        // folder.
        ChosenFilePicker.Next = pdf;
        Click(Labelled("CommonPdf"));
        await Until(() => toasts.Contains("✓ " + L.T("PdfExported")));
        using var document = PdfDocument.Open(pdf);
        // PdfPig reads the words of every page; joining them with spaces lets one Contains check
        // find a word on any page.
        var words = string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        Assert.Contains("Fécamp", words);
        Assert.Contains("Duvergier", words);
    }

    [AvaloniaFact]
    public async Task FullRecordButtons_AddToFavouritesAndCollection_ShowTheSource_AndOpenTheEditPage()
    {
        // The type id is passed explicitly; every other constructor argument comes from the
        // provider.
        var record = ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(sp, Fecamp);
        Show(record);
        await Until(() => !record.IsLoading);

        Click(Labelled("TypeAddFavorite"));
        await Until(() => toasts.Contains("♥ " + L.T("TypeAddedFavorite")));
        Assert.Equal([Fecamp], await sp.GetRequiredService<IWishlistService>().GetWantedIdsAsync());

        // The stand-in's image source is no web address: it is shown, not opened.
        Click(Labelled("TypeOpenSource"));
        Assert.Contains(L.F("TypeSource", "Placeholder"), toasts);

        Click(Labelled("CommonEdit"));
        Assert.IsType<PostcardTypeEditViewModel>(pages.Last());

        Click(Labelled("CommonAddToCollection"));
        // Adding to the collection navigates to the collection page; exactly one card must then be
        // stored, for this type.
        await Until(() => pages.Last() is CollectionViewModel);
        var card = Assert.Single(await sp.GetRequiredService<ICollectionService>().GetAllAsync());
        Assert.Equal(Fecamp, card.PostcardTypeId);
    }

    [AvaloniaFact]
    public async Task EditPage_SaveStoresTheFieldsAndTheNewFront_CancelStoresNothing()
    {
        var catalogue = sp.GetRequiredService<ICatalogueService>();
        var edit = PostcardTypeEditViewModel.Create(sp, Fecamp);
        Show(edit);
        await Until(() => edit.Title.Length > 0);

        // A box is found by its current text, so each field can be found only while it still shows
        // its loaded value.
        TextBox Box(string text) => Find<TextBox>().Single(t => t.Text == text);
        Box("Fécamp — Les quais et le bassin").Text = "Fécamp — Le bassin Bérigny";
        Box("A.D. 112").Text = "A.D. 113";
        // The box showing 1905 is the start year of the type's estimated period, checked after
        // saving as EstimatedYearFrom.
        Box("1905").Text = "1908";
        Find<ComboBox>().Single(c => c.ItemsSource == edit.Eras).SelectedItem = CatalogTerms.Era(PostcardEra.Interwar);
        var front = Path.Combine(paths.Root, "new-front.png");
        // Another type's front, copied outside the image folders, stands for a file chosen by the
        // user.
        File.Copy(Path.Combine(paths.ReferenceImagesDir, "pd-0002-recto.png"), front);
        ChosenFilePicker.Next = front;
        Click(Labelled("TypeEditReplaceFront"));
        await Until(() => edit.FrontImagePath == front);

        Click(Labelled("CommonSave"));
        await Until(() => pages.LastOrDefault() is PostcardTypeDetailViewModel);
        var stored = await catalogue.GetByIdAsync(Fecamp);
        Assert.Equal("Fécamp — Le bassin Bérigny", stored.Title);
        Assert.Equal("A.D. 113", stored.PublisherReference);
        Assert.Equal(1908, stored.EstimatedYearFrom);
        Assert.Equal(PostcardEra.Interwar, stored.Era);
        var image = stored.Images.Single(i => i.Face == PostcardFace.Front);
        Assert.True(image.IsUserOwned);
        // The saved front is stored under the collection images folder, while the back keeps its
        // reference image.
        Assert.StartsWith(paths.CollectionImagesDir, image.LocalPath);
        Assert.True(File.Exists(image.LocalPath));
        Assert.Equal("pd-0001-verso.png", stored.Images.Single(i => i.Face == PostcardFace.Back).LocalPath);

        var again = PostcardTypeEditViewModel.Create(sp, Fecamp);
        Show(again);
        await Until(() => again.Title.Length > 0);
        Box("Fécamp — Le bassin Bérigny").Text = "Autre titre";
        // Cleared so that Single checks that cancelling made exactly one navigation, back to the
        // record.
        pages.Clear();
        Click(Labelled("CommonCancel"));
        Assert.IsType<PostcardTypeDetailViewModel>(Assert.Single(pages));
        // Reloaded from the service: the cancelled title change must not be stored.
        Assert.Equal("Fécamp — Le bassin Bérigny", (await catalogue.GetByIdAsync(Fecamp)).Title);
    }
}
