/*
 * Tests of the trays page on the program's own service provider, where the schema is reconciled
 * but the app is never started. Some tests call the page's methods and commands directly; others
 * show it in a headless window and click buttons found in its visual tree, because the view starts
 * the page's work without awaiting it. Until polls a condition, and Refreshes counts resets of the
 * unassigned cards to tell when slot refreshes have ended. Each test owns its data root and
 * provider through using declarations.
 */
using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Storage;
using PostcardDesk.Data;
using PostcardDesk.Infrastructure;
using PostcardDesk.Stubs;

namespace PostcardDesk.Tests.App;

/// <summary>The trays page on the program's own service provider and a temporary data root.</summary>
public class TraysTests
{
    private static ServiceProvider Program(TestData data)
    {
        var paths = new AppPaths(data.Root);
        // Builds without StartAsync; the folders are created and both databases reconciled here,
        // each context disposed as soon as it is done.
        paths.EnsureDirectories();
        var sp = CompositionRoot.Build(paths);
        using (var catalog = sp.GetRequiredService<CatalogDbContext>()) SchemaReconciler.Reconcile(catalog);
        using (var user = sp.GetRequiredService<UserDbContext>()) SchemaReconciler.Reconcile(user);
        return sp;
    }

    /// <summary>The page loads its tree unawaited in its constructor, and fills the parent list at its end.</summary>
    private static async Task<TraysViewModel> Page(IServiceProvider sp)
    {
        // Builds the page, resolving its constructor arguments from the provider.
        var vm = ActivatorUtilities.CreateInstance<TraysViewModel>(sp);
        // The parent list always holds at least the root choice, so a non-empty list means loading
        // has reached its end.
        await Until(() => vm.ParentChoices.Count > 0);
        return vm;
    }

    private static async Task Until(Func<bool> done)
    {
        // Unlike the shell tests, this polls without running dispatcher jobs: up to 250 rounds of
        // 20 ms.
        for (var i = 0; i < 250 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    /// <summary>
    /// The view starts the page's work without awaiting it; each slot refresh ends by refilling the
    /// unassigned cards, so the returned wait lasts until that many refreshes have ended.
    /// </summary>
    private static Func<int, Task> Refreshes(TraysViewModel vm)
    {
        var count = 0;
        // Counts are cumulative from the moment of subscribing, so refreshed(3) after refreshed(1)
        // waits for two more refreshes.
        vm.Unassigned.CollectionChanged += (_, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) count++; };
        return n => Until(() => count >= n);
    }

    private static async Task<Button> Find(Window window, Func<Button, bool> which)
    {
        await Until(() => window.GetVisualDescendants().OfType<Button>().Any(which));
        // Single throws if more than one button matches, so each predicate must pick out exactly
        // one.
        return window.GetVisualDescendants().OfType<Button>().Single(which);
    }

    private static async Task<Guid> Card(IServiceProvider sp, string number, Guid? into = null, int? page = null, int? slot = null)
    {
        var id = await sp.GetRequiredService<ICollectionService>().AddAsync(new CollectionPostcard { InventoryNumber = number });
        // A card is put in storage only when a location is given; page and slot are passed through
        // even when null.
        if (into is { } location) await sp.GetRequiredService<IStorageService>().AssignAsync(id, location, page, slot);
        return id;
    }

    /// <summary>
    /// Raises Click directly, without pointer input or hit-testing.
    /// </summary>
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task TrayAndSubLocationAreCreatedFromTheForm()
    {
        using var data = new TestData();
        using var sp = Program(data);
        var vm = await Page(sp);

        vm.NewTrayName = "Album 1";
        vm.NewTrayType = CatalogTerms.StorageType(StorageLocationType.Album);
        // Going by the tree's assertion below, the entered 5000 shows as a capacity of 1000.
        vm.NewTrayCapacity = "5000";
        await vm.CreateTrayCommand.ExecuteAsync(null);
        vm.NewTrayName = "Pochette";
        // A type text that names no known type comes out as Drawer, and an empty capacity as null,
        // going by the assertion below.
        vm.NewTrayType = "?";
        vm.NewTrayCapacity = "";
        vm.NewTrayParent = vm.ParentChoices.Single(p => p.Name == "Album 1");
        await vm.CreateTrayCommand.ExecuteAsync(null);

        var album = Assert.Single(vm.Tree);
        Assert.Equal((StorageLocationType.Album, 1000, 0), (album.Type, album.Capacity, album.CardCount));
        var sleeve = Assert.Single(album.Children);
        Assert.Equal(("Pochette", StorageLocationType.Drawer, null), (sleeve.Name, sleeve.Type, sleeve.Capacity));
        // The sub-location is listed under its parent, indented by three spaces.
        Assert.Equal([L.T("TraysRoot"), "Album 1", "   Pochette"], vm.ParentChoices.Select(p => p.DisplayName));
        // The new location is the selected one, and without a capacity it counts its cards only.
        Assert.True(vm.HasTrays && vm.HasSelection);
        Assert.Equal(("Pochette", L.F("TraysCount", 0)), (vm.SelectedTrayName, vm.CapacityText));
        Assert.Empty(vm.Slots);
        Assert.Equal("", vm.NewTrayName);
    }

    [AvaloniaFact]
    public async Task ACardPickedForAnEmptySlotGoesIntoThatSlot()
    {
        using var data = new TestData();
        using var sp = Program(data);
        // A capacity of 6 gives the six slots checked below.
        var box = await sp.GetRequiredService<IStorageService>().CreateAsync("Boîte", StorageLocationType.Box, 6, null);
        var a = await Card(sp, "A", box);
        var b = await Card(sp, "B");
        var vm = await Page(sp);
        var refreshed = Refreshes(vm);
        var window = new Window { Content = vm, Width = 1200, Height = 800 };
        window.Show();

        // Selecting the tray in the tree shows its six slots: the card, then five empty ones.
        await Until(() => window.GetVisualDescendants().OfType<TreeView>().Any());
        window.GetVisualDescendants().OfType<TreeView>().Single().SelectedItem = vm.Tree[0];
        // Selecting the tray triggers the first slot refresh.
        await refreshed(1);
        Assert.Equal([a, null, null, null, null, null], vm.Slots.Select(s => s.PostcardId));
        // 1 card held out of 6, with 5 free.
        Assert.Equal(L.F("TraysCapacityFull", 1, 6, 5), vm.CapacityText);

        // The fourth position, counting from 0, is empty, so clicking it opens the picker instead
        // of zooming.
        Click(await Find(window, x => x.Classes.Contains("slot") && x.DataContext is TraySlot { Position: 3 }));
        Assert.True(vm.ShowPicker);
        Click(await Find(window, x => x.DataContext is PostcardChip { Id: var id } && id == b));
        // Picking a card brings the count to three, two more refreshes after the first one.
        await refreshed(3);
        Assert.Equal([a, null, null, b, null, null], vm.Slots.Select(s => s.PostcardId));
        Assert.Equal([0, 1, 2, 3, 4, 5], vm.Slots.Select(s => s.Position));
        Assert.False(vm.ShowPicker);
        Assert.Empty(vm.Unassigned);
        Assert.Equal(2, vm.Tree[0].CardCount);

        // A click on a card opens it large instead.
        Click(await Find(window, x => x.Classes.Contains("slot") && x.DataContext is TraySlot { Position: 0 }));
        Assert.True(vm.ZoomVisible && !vm.ShowPicker);
        Assert.Equal("A", vm.ZoomLabel);
        window.Close();

        // Hidden empty slots close the gap; a card picked with no slot clicked goes after the last.
        var c = await Card(sp, "C");
        vm.ShowEmptySlots = false;
        await refreshed(4);
        Assert.Equal([a, b], vm.Slots.Select(s => s.PostcardId));
        // Called directly with no slot clicked, so the card is placed after the last one.
        await vm.PickPostcardAsync(Assert.Single(vm.Unassigned));
        Assert.Equal([a, b, c], vm.Slots.Select(s => s.PostcardId));
    }

    [AvaloniaFact]
    public async Task CardsAreReorderedAndRemovedFromTheTray()
    {
        using var data = new TestData();
        using var sp = Program(data);
        var sleeve = await sp.GetRequiredService<IStorageService>().CreateAsync("Pochette", StorageLocationType.Sleeve, null, null);
        var a = await Card(sp, "A", sleeve);
        var b = await Card(sp, "B", sleeve);
        var c = await Card(sp, "C", sleeve);
        var vm = await Page(sp);
        // Awaited directly, so no refresh counter is needed here.
        await vm.SelectLocationAsync(vm.Tree[0]);
        Assert.Equal([a, b, c], vm.Slots.Select(s => s.PostcardId));

        // Forward the card lands after its target, backward before it; a stale id changes nothing.
        await vm.ReorderAsync(a, c);
        Assert.Equal([b, c, a], vm.Slots.Select(s => s.PostcardId));
        await vm.ReorderAsync(a, b);
        Assert.Equal([a, b, c], vm.Slots.Select(s => s.PostcardId));
        await vm.ReorderAsync(Guid.NewGuid(), b);
        Assert.Equal([a, b, c], vm.Slots.Select(s => s.PostcardId));

        // The remove badge takes the card out of the tray into the unassigned cards, not out of the collection.
        var refreshed = Refreshes(vm);
        var window = new Window { Content = vm };
        window.Show();
        // The badge is the button on B's slot that is not the slot button itself.
        Click(await Find(window, x => !x.Classes.Contains("slot") && x.DataContext is TraySlot { PostcardId: var id } && id == b));
        await refreshed(2);
        // Empty slots are filtered out, because the removed card may leave a gap.
        Assert.Equal([a, c], vm.Slots.Where(s => !s.IsEmpty).Select(s => s.PostcardId));
        Assert.Equal(b, vm.Unassigned[0].Id);
        Assert.Equal(2, vm.Tree[0].CardCount);
        // All three cards remain in the collection.
        Assert.Equal(3, (await sp.GetRequiredService<ICollectionService>().GetAllAsync()).Count);
        window.Close();
    }

    [AvaloniaFact]
    public async Task LabelsAreExportedToTheFileTheDialogNames()
    {
        using var data = new TestData();
        using var sp = Program(data);
        var storage = sp.GetRequiredService<IStorageService>();
        var album = await storage.CreateAsync("Album 1", StorageLocationType.Album, 10, null);
        var empty = await storage.CreateAsync("Vide", StorageLocationType.Box, null, null);
        // Four cards with page and slot, page only, slot only, and neither; the blank inventory
        // number is written as the no-record text.
        await Card(sp, "CP-1", album, page: 2, slot: 3);
        await Card(sp, "", album, page: 4);
        await Card(sp, "CP-3", album, slot: 7);
        await Card(sp, "CP-4", album);
        var file = Path.Combine(data.Root, "labels.txt");
        var vm = await Page(sp);
        // The save dialog answers the file, as if the user had chosen it.
        var window = new Window();
        // The chosen-file picker is installed on this window and the dialog service is given it as
        // owner, so the save dialog answers with Next, which is set before each export.
        ChosenFilePicker.Install(window);
        window.Show();
        sp.GetRequiredService<DialogService>().SetOwner(window);

        await vm.SelectLocationAsync(vm.Tree.Single(n => n.Id == album));
        ChosenFilePicker.Next = file;
        await vm.ExportLabelsCommand.ExecuteAsync(null);
        Assert.Equal(
            [L.F("TraysLabelsTitle", "Album 1"), new string('-', 40),
             "  1. CP-1" + L.F("TraysPageSlot", 2, 3), "  2. " + L.T("TraysCardNoRecord") + L.F("TraysPageOnly", 4),
             "  3. CP-3" + L.F("TraysSlotOnly", 7), "  4. CP-4"],
            File.ReadAllLines(file));

        await vm.SelectLocationAsync(vm.Tree.Single(n => n.Id == empty));
        ChosenFilePicker.Next = file;
        await vm.ExportLabelsCommand.ExecuteAsync(null);
        window.Close();
        // An empty tray gets the title, the rule and the empty-tray line only.
        Assert.Equal([L.F("TraysLabelsTitle", "Vide"), new string('-', 40), L.T("TraysLabelsEmpty")], File.ReadAllLines(file));
    }
}
