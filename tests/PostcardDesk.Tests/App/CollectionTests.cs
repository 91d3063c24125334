/*
 * Drives the collection pages end to end. Each test opens a fresh Desk, which builds the program's
 * service provider on a temporary data root, runs its start steps and switches the UI language to
 * French. The test then stores cards through the collection service, resolves a page view model
 * and shows it in a window. Page loads run asynchronously, so checks on a shown page first wait
 * through Until, which polls a condition for about five seconds. Desk.Dispose tears down the
 * provider, clears the static image roots and the SQLite pools, and deletes the root, so each test
 * starts from an empty root.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DeskSuite.Localization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Images;
using PostcardDesk.Core.Pdf;
using PostcardDesk.Core.Storage;
using PostcardDesk.Infrastructure;
using PostcardDesk.Pdf;
using SkiaSharp;
using UglyToad.PdfPig;

namespace PostcardDesk.Tests.App;

/// <summary>
/// The collection pages (list, a card's page, its form) as the program builds them: its own service
/// provider and start steps on a temporary data root holding the stand-in catalogue, the pages shown
/// in a headless window through the program's view lookup.
/// </summary>
public class CollectionTests
{
    /// <summary>
    /// Catalogue type ids used as PostcardTypeId. The assertions below expect their titles to begin
    /// with Fécamp and Étretat respectively.
    /// </summary>
    private static readonly Guid Fecamp = Guid.Parse("70000000-0000-4000-8000-000000000001");
    private static readonly Guid Etretat = Guid.Parse("70000000-0000-4000-8000-000000000002");

    /// <summary>A data root with the stand-in catalogue, started as the program starts.</summary>
    private sealed class Desk : IDisposable
    {
        /// <summary>
        /// Each Desk creates its own temporary directory as data root, so tests do not share a
        /// database or an image folder.
        /// </summary>
        public readonly AppPaths Paths = new(Directory.CreateTempSubdirectory("postcarddesk-coll-").FullName);
        /// <summary>
        /// Assigned in Open after the catalogue is loaded, so Get only works on a Desk returned by
        /// Open.
        /// </summary>
        public ServiceProvider Sp = null!;
        public T Get<T>() where T : notnull => Sp.GetRequiredService<T>();

        /// <summary>
        /// The order matters. Directories come first, then the catalogue database and reference
        /// images are written, and only then is the provider built and started, so the start steps
        /// find the catalogue in place.
        /// </summary>
        public static async Task<Desk> Open()
        {
            var desk = new Desk();
            desk.Paths.EnsureDirectories();
            TestData.LoadCatalogStub(desk.Paths.CatalogDatabase, desk.Paths.ReferenceImagesDir);
            desk.Sp = CompositionRoot.Build(desk.Paths);
            await CompositionRoot.StartAsync(desk.Sp);
            // Set after start; the French strings asserted throughout the tests depend on it.
            Localizer.Current.SetLanguage("fr");
            return desk;
        }

        /// <summary>A card stored through the collection service, optionally with the owner's own front photo.</summary>
        public async Task<Guid> Card(string inventory, Guid? type, bool photo = false, Action<CollectionPostcard>? fill = null)
        {
            // fill runs after the inventory number and type are set, so it can override them or
            // add other fields before the card is stored.
            var card = new CollectionPostcard { InventoryNumber = inventory, PostcardTypeId = type };
            fill?.Invoke(card);
            if (photo)
            {
                // The picture is saved through the image storage first. The card records the path
                // returned by storage, marked as the owner's front face.
                var stored = await Get<IImageStorage>().SaveCollectionImageAsync(Picture());
                card.Images.Add(new PostcardImage { Face = PostcardFace.Front, IsUserOwned = true, LocalPath = stored.LocalPath });
            }
            // Returns the id the collection service gives the new card.
            return await Get<ICollectionService>().AddAsync(card);
        }

        /// <summary>A small PNG in the data root, as a photo the owner would pick.</summary>
        public string Picture()
        {
            // The file name is fixed, so each call overwrites the same scan.png in the root.
            var path = Path.Combine(Paths.Root, "scan.png");
            using var bitmap = new SKBitmap(60, 40);
            bitmap.Erase(SKColors.SteelBlue);
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        public void Dispose()
        {
            // The provider is disposed first, so its services let go of their connections before
            // the pools are cleared and the directory is removed.
            Sp.Dispose();
            // These image roots are static and outlive the provider. Resetting them stops a later
            // test in the same process from resolving images against this deleted root.
            ImagePathResolver.ImagesRoot = null;
            PostcardPdfGenerator.ImagesRoot = null;
            // Pooled SQLite connections can keep the database file open, which would make the
            // recursive delete fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Paths.Root, true);
        }
    }

    /// <summary>A page in a headless window, its view found by the program's own view lookup.</summary>
    private static Window Show(object page)
    {
        // Using the page object as Content lets the App's view lookup pick its view. The fixed
        // size gives the layout a definite area to measure against.
        var window = new Window { Content = page, Width = 1200, Height = 900 };
        window.Show();
        return window;
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 250 times at 20 ms, about five seconds, and stops early once done holds. The
        // final assert fails the test if done never becomes true.
        for (var i = 0; i < 250 && !done(); i++) await Task.Delay(20);
        // Pending UI jobs run once more so that bindings reflect the last change before the final
        // check and the caller's visual-tree queries.
        Dispatcher.UIThread.RunJobs();
        Assert.True(done());
    }

    /// <summary>
    /// Only effectively visible text blocks count, so text in collapsed parts of a page is ignored.
    /// An entry can be null.
    /// </summary>
    private static IEnumerable<string?> Texts(Window window) =>
        window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);

    [AvaloniaFact]
    public async Task CollectionPageListsTheCardsAndAQueryNarrowsThem()
    {
        using var desk = await Desk.Open();
        await desk.Card("INV-1", Fecamp, fill: c => c.PurchasePrice = 12m);
        await desk.Card("INV-2", Etretat, fill: c => c.PurchasePrice = 20m);

        var page = desk.Get<CollectionViewModel>();
        var window = Show(page);
        // The wait covers HasSelection as well as the count, because the page is expected to
        // select a card by itself once it has loaded.
        await Until(() => page.Items.Count == 2 && page.HasSelection);
        var titles = page.Items.Select(i => i.Title).ToList();
        Assert.Equal(["Étretat — La Porte d'Aval et l'Aiguille", "Fécamp — Les quais et le bassin"], titles);
        Assert.Equal(L.F("CollCount", 2), page.Summary);
        // Checks that the view produced one list item per card, not just that the view model's
        // list holds two.
        Assert.Equal(2, window.GetVisualDescendants().OfType<ListBoxItem>().Count());
        Assert.Contains("Fécamp, vers 1905-1910", Texts(window));

        // A text query on the place narrows the list to the single Fécamp card, and the summary
        // switches from the count message to the matching message.
        page.Query = "Fécamp";
        await Until(() => page.Items.Count == 1);
        Assert.Equal("Fécamp — Les quais et le bassin", page.Items[0].Title);
        Assert.Equal(L.F("CollMatching", 1), page.Summary);

        // A price bound typed with a decimal point, where the point groups thousands.
        page.Query = "";
        // Clearing the query first brings both cards back, so the price bound is the only filter
        // in effect for the next step.
        await Until(() => page.Items.Count == 2);
        var culture = CultureInfo.CurrentCulture;
        // The culture changes only around the assignment, so the test relies on the bound text
        // being read while the setter runs. Read with de-DE rules, 12.50 would become 1250 and
        // both cards (12 and 20) would stay. Read as 12.5, only the card at 12 passes, which is
        // the one-item result expected below.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try { page.Filters.PriceMaxText = "12.50"; }
        finally { CultureInfo.CurrentCulture = culture; }
        await Until(() => page.Items.Count == 1);
        Assert.Equal("Fécamp — Les quais et le bassin", page.Items[0].Title);
        window.Close();
    }

    [AvaloniaFact]
    public async Task DeletingACardAsksThenRemovesIt_PerCardButtonsActOnTheirOwnCard()
    {
        using var desk = await Desk.Open();
        await desk.Card("INV-1", Fecamp);
        await desk.Card("INV-2", Etretat);
        var page = desk.Get<CollectionViewModel>();
        var window = Show(page);
        // The dialog service needs an owner window. The confirmation then appears in
        // window.OwnedWindows, which is where Answer looks for it.
        desk.Get<DialogService>().SetOwner(window);
        await Until(() => page.Items.Count == 2 && page.HasSelection);
        var selected = page.SelectedItem!;
        // other is whichever card the page did not select on load. The per-card commands below can
        // then be shown to act on their argument rather than on the selection.
        var other = page.Items.Single(i => i != selected);

        // The heart of a card that is not selected marks that card's type, not the selected one's.
        await page.ToggleFavoriteCommand.ExecuteAsync(other);
        Assert.True(other.IsFavorite);
        Assert.False(selected.IsFavorite || page.DetailIsFavorite);
        // Favouriting goes through the wishlist: the wanted ids hold exactly the other card's
        // type.
        Assert.Equal([other.PostcardTypeId!.Value], await desk.Get<IWishlistService>().GetWantedIdsAsync());

        async Task Answer(string button)
        {
            // The delete command is started but not awaited. It waits on the confirmation dialog,
            // so awaiting it first would wait on a dialog that nobody answers.
            var deleting = page.DeleteSelectedCommand.ExecuteAsync(other);
            await Until(() => window.OwnedWindows.Count == 1);
            // While the dialog is open the card is still stored; deletion happens only after the
            // answer.
            Assert.NotNull(await desk.Get<ICollectionService>().GetByIdAsync(other.Id));
            // The button is found by its localized label and pressed by raising Click, as a user
            // click would.
            window.OwnedWindows[0].GetLogicalDescendants().OfType<Button>()
                .Single(b => (string?)b.Content == L.T(button)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await deleting;
        }

        // Cancel leaves the card in place. The same flow with confirm then removes it from the
        // store and, once the page reloads, from the list, leaving only the selected card.
        await Answer("CommonCancel");
        Assert.NotNull(await desk.Get<ICollectionService>().GetByIdAsync(other.Id));
        await Answer("DlgConfirm");
        Assert.Null(await desk.Get<ICollectionService>().GetByIdAsync(other.Id));
        await Until(() => page.Items.Count == 1);
        Assert.Equal(selected.Id, page.Items[0].Id);
        window.Close();
    }

    [AvaloniaFact]
    public async Task CardPageShowsItsFieldsAndBothTheOwnersAndTheTypesPhotos()
    {
        using var desk = await Desk.Open();
        // A catalogue-typed card with a stored front photo and the owner's fields filled, so each
        // detail property checked below has a value to show.
        var id = await desk.Card("INV-7", Fecamp, photo: true, c =>
        {
            c.IsUsed = true;
            c.OverallGrade = PostcardGrade.VeryGood;
            c.PurchaseDate = new DateOnly(2024, 5, 3);
            c.Seller = "Brocante de Rouen";
            c.PostmarkText = "Fécamp 12-8-1907";
            c.MessageTranscription = "Bons baisers";
            c.Notes = "Coin émoussé";
        });
        // The stored photo path, as recorded by Desk.Card, is what the page should show as the
        // front.
        var own = (await desk.Get<ICollectionService>().GetByIdAsync(id)).Images.Single().LocalPath;

        // ActivatorUtilities builds the page from the provider's services plus the explicit id
        // argument.
        var detail = ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(desk.Sp, id);
        var window = Show(detail);
        // Inventory is filled by the page's asynchronous load, so once it matches, the other
        // properties can be checked.
        await Until(() => detail.Inventory == "INV-7");
        // Catalogue fields come from the linked type and owner fields from the card. Back type,
        // circulated and grade are localized terms, and the purchase date shows as yyyy-MM-dd.
        Assert.Equal(
            ["Fécamp — Les quais et le bassin", "A. Duvergier, éditeur", "Fécamp", "vers 1905-1910", "Les Côtes normandes", "A.D. 112",
             L.T("BackDivided"), L.T("CommonYes"), L.T("GradeVeryGood"), "2024-05-03", "Brocante de Rouen", "Fécamp 12-8-1907", "Bons baisers", "Coin émoussé"],
            [detail.Title, detail.Publisher, detail.Place, detail.Date, detail.Series, detail.Reference,
             detail.BackType, detail.Circulated, detail.Grade, detail.PurchaseDateText, detail.SellerText, detail.PostmarkText, detail.Message, detail.Notes]);
        Assert.True(detail.HasLinkedType && detail.HasReverse && detail.HasMessage && detail.HasNotes);

        // The owner's own front photo, the type's back, both drawn from their stored files.
        Assert.Equal(own, detail.FrontImagePath);
        // The card has no photo of its own for the back, so the page shows the type's verso file,
        // given as a bare name rather than a full path.
        Assert.Equal("pd-0001-verso.png", detail.BackImagePath);
        // Pending jobs run so the image controls load their sources before counting. Two non-null
        // sources mean both front and back are drawn, and the no-back-scan message stays hidden.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(2, window.GetVisualDescendants().OfType<Image>().Count(i => i.Source is not null));
        Assert.DoesNotContain(L.T("CommonNoBackScan"), Texts(window));

        // Zoom takes a path as its parameter, shows the overlay, and keeps that same path for the
        // enlarged image.
        detail.ShowZoomCommand.Execute(detail.BackImagePath);
        Assert.True(detail.ZoomVisible);
        Assert.Equal("pd-0001-verso.png", detail.ZoomImagePath);
        window.Close();
    }

    [AvaloniaFact]
    public async Task AddingACardWithAFrontPhotoStoresItWithThePhotoAndItsInventoryNumber()
    {
        using var desk = await Desk.Open();
        ViewModelBase? shown = null;
        // Records the page the navigation service moves to, so the test can check that saving
        // returns to the collection list.
        desk.Get<NavigationService>().Navigated += vm => shown = vm;

        // Create builds a new-card form with the picked photo as its front. The wait below covers
        // both the generated inventory number and the photo being taken up.
        var form = CollectionPostcardEditViewModel.Create(desk.Sp, initialFrontPhotoPath: desk.Picture());
        var window = Show(form);
        await Until(() => form.InventoryNumber != "" && form.HasFrontPhoto);
        // A title typed on a card with no catalogue type is stored on a custom type that the card
        // points to, as the CustomPostcardTypeId lookup below shows.
        form.Title = "Vœux de Nouvel An";
        await form.SaveCommand.ExecuteAsync(null);

        var card = Assert.Single(await desk.Get<ICollectionService>().GetAllAsync());
        Assert.Equal(form.InventoryNumber, card.InventoryNumber);
        var photo = Assert.Single(card.Images);
        Assert.True(photo.IsUserOwned && photo.Face == PostcardFace.Front);
        // The saved photo lives under the collection images folder and exists on disk there.
        Assert.StartsWith(desk.Paths.CollectionImagesDir, photo.LocalPath);
        Assert.True(File.Exists(photo.LocalPath));
        Assert.Equal("Vœux de Nouvel An", (await desk.Get<ICollectionService>().GetCustomTypeAsync(card.CustomPostcardTypeId!.Value)).Title);
        Assert.IsType<CollectionViewModel>(shown);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ACardWithoutACatalogueTypeShowsItsOwnPublisherPlaceSeriesAndThemeOnItsPage()
    {
        using var desk = await Desk.Open();
        // With no type chosen, publisher, place, series and theme are typed as free names.
        var form = CollectionPostcardEditViewModel.Create(desk.Sp);
        var window = Show(form);
        await Until(() => form.InventoryNumber != "");
        (form.PublisherName, form.PlaceName, form.SeriesName, form.ThemeName) = ("Éditions du Port", "Dieppe", "Le littoral", "Plage");
        await form.SaveCommand.ExecuteAsync(null);
        // The form window closes before the detail page opens for the saved card.
        window.Close();

        var card = Assert.Single(await desk.Get<ICollectionService>().GetAllAsync());
        var detail = ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(desk.Sp, card.Id);
        window = Show(detail);
        await Until(() => detail.Inventory == card.InventoryNumber);
        // The theme name appears as the detail page's Subtitle.
        Assert.Equal(["Éditions du Port", "Dieppe", "Le littoral", "Plage"], [detail.Publisher, detail.Place, detail.Series, detail.Subtitle]);
        Assert.Contains("Éditions du Port", Texts(window));
        window.Close();
    }

    [AvaloniaFact]
    public async Task EditingACardThatSitsInATrayKeepsItInTheTrayAtItsPlace()
    {
        using var desk = await Desk.Open();
        var storage = desk.Get<IStorageService>();
        // A box location with capacity 10. INV-1 is assigned first, so INV-2 takes the next
        // position.
        var tray = await storage.CreateAsync("Plateau A", StorageLocationType.Box, 10, null);
        await storage.AssignAsync(await desk.Card("INV-1", Etretat), tray);
        // INV-2 carries an estimated value with its own date, which the edit below must leave as
        // stored.
        var id = await desk.Card("INV-2", Fecamp, fill: c => (c.EstimatedValue, c.EstimatedAt) = (30m, new DateOnly(2020, 3, 1)));
        await storage.AssignAsync(id, tray);

        var form = CollectionPostcardEditViewModel.Create(desk.Sp, id);
        var window = Show(form);
        // IsEdit together with the inventory number confirms the form loaded the existing card
        // rather than starting a new one.
        await Until(() => form.IsEdit && form.InventoryNumber == "INV-2");
        form.Notes = "Rangée au plateau A";
        await form.SaveCommand.ExecuteAsync(null);

        var card = await desk.Get<ICollectionService>().GetByIdAsync(id);
        Assert.Equal("Rangée au plateau A", card.Notes);
        // Position 1 is INV-2's slot after INV-1, so the save kept both the location and the place
        // within it.
        Assert.Equal((tray, 1), (card.StorageLocationId!.Value, card.StoragePosition!.Value));
        Assert.Equal((30m, new DateOnly(2020, 3, 1)), (card.EstimatedValue!.Value, card.EstimatedAt!.Value));   // the estimate keeps its date
        // The tray's listing still holds both cards, in their original order.
        Assert.Equal(["INV-1", "INV-2"], (await storage.GetLocationPostcardsAsync(tray)).Select(c => c.InventoryNumber));
        window.Close();
    }

    [AvaloniaFact]
    public async Task ACardsPdfIsWrittenWithItsTypesPictures()
    {
        using var desk = await Desk.Open();
        // No window is shown; the PDF generator is called directly with the stored card.
        var card = await desk.Get<ICollectionService>().GetByIdAsync(await desk.Card("INV-9", Fecamp));
        // The target lies in the data root's documents folder, so Dispose removes it with the
        // rest.
        var target = Path.Combine(desk.Paths.DocumentsDir, "card.pdf");

        await desk.Get<IPostcardPdfGenerator>().GenerateCollectionPostcardAsync(card, target);

        // PdfPig reads back a single page. Its text must carry the inventory number and the type's
        // title, and the page must embed two images.
        using var pdf = PdfDocument.Open(target);
        var page = Assert.Single(pdf.GetPages());
        Assert.Contains("INV-9", page.Text);
        Assert.Contains("Fécamp — Les quais et le bassin", page.Text);
        Assert.Equal(2, page.GetImages().Count());
    }
}
