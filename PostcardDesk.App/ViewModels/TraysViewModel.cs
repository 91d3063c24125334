/*
 * Drives the trays screen: it loads every storage location, links them into a parent/child tree,
 * and shows the selected location's cards as a grid of slots next to the cards with no location.
 * Each change (create, rename, delete, move, assign, unassign, reorder, drop) goes through
 * IStorageService and is followed by reloading the slots and/or the tree, so the view shows the
 * stored state. The selection is kept only as _selectedLocationId, because LoadTreeAsync replaces
 * every node object and then reselects by id. Clicking an empty slot stores its position in
 * _pendingSlotIndex, which PickPostcardAsync uses once a card is chosen from the picker.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Storage;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Uložníci. Strom řad → polic → zásuvek, vlastní
/// pohledy umístěné ručně. Karta nemusí být v žádném
/// uložníku a do libovolné zásuvky stačí přetáhnout.
/// </summary>
public partial class TraysViewModel : ViewModelBase
{
    /// <summary>
    /// Only the starting text of NewTrayCapacity; typed values are clamped to 1..1000 when a tray
    /// is created or edited.
    /// </summary>
    private const int DefaultCapacity = 20;

    private readonly IStorageService _storage;
    private readonly NavigationService _navigation;
    private readonly DialogService _dialog;
    private readonly NotificationService _notify;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// -1 means no empty slot is waiting for a card; SlotClicked sets it and PickPostcardAsync
    /// resets it.
    /// </summary>
    private int _pendingSlotIndex = -1;
    /// <summary>
    /// Outlives tree reloads so the same location can be reselected; while null, the commands that
    /// act on a location return at once.
    /// </summary>
    private Guid? _selectedLocationId;

    public ObservableCollection<LocationNode> Tree { get; } = new();
    public ObservableCollection<LocationNode> ParentChoices { get; } = new();
    public ObservableCollection<TraySlot> Slots { get; } = new();
    public ObservableCollection<PostcardChip> Unassigned { get; } = new();

    /// <summary>
    /// Labels keep the order of CatalogTerms.StorageTypes, and ParseType maps a label back by that
    /// same index.
    /// </summary>
    public string[] StorageTypes { get; } = CatalogTerms.StorageTypes
        .Select(CatalogTerms.StorageType)
        .ToArray();

    [ObservableProperty]
    private bool _hasTrays;

    [ObservableProperty]
    private bool _hasSelection;

    [ObservableProperty]
    private string _selectedTrayName = "";

    [ObservableProperty]
    private int _gridColumns = 5;

    [ObservableProperty]
    private string _capacityText = "";

    [ObservableProperty]
    private bool _showEmptySlots = true;

    [ObservableProperty]
    private bool _showPicker;

    [ObservableProperty]
    private string _newTrayName = "";

    [ObservableProperty]
    private string _newTrayCapacity = DefaultCapacity.ToString();

    [ObservableProperty]
    private string _newTrayType = CatalogTerms.StorageType(StorageLocationType.Drawer);

    [ObservableProperty]
    private LocationNode? _newTrayParent;

    [ObservableProperty]
    private bool _zoomVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasZoomImage))]
    private string? _zoomImagePath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasZoomBack))]
    private string? _zoomBackImagePath;

    public bool HasZoomImage => !string.IsNullOrWhiteSpace(ZoomImagePath);
    public bool HasZoomBack => !string.IsNullOrWhiteSpace(ZoomBackImagePath);

    [ObservableProperty]
    private string _zoomLabel = "";

    public TraysViewModel(IStorageService storage, NavigationService navigation,
                          DialogService dialog, NotificationService notify, IServiceProvider sp)
    {
        _storage = storage;
        _navigation = navigation;
        _dialog = dialog;
        _notify = notify;
        _sp = sp;

        // The constructor cannot await, so the task is discarded and the constructor returns
        // before the tree is filled.
        _ = LoadTreeAsync();
    }

    private async Task LoadTreeAsync()
    {
        var all = await _storage.GetAllAsync();
        // Nodes are keyed by id so each child finds its parent with one lookup; duplicate ids
        // would make ToDictionary throw.
        var nodes = all.ToDictionary(l => l.Id, l => new LocationNode(
            l.Id, l.Name, l.Type, l.Capacity, l.ParentId, l.Postcards.Count));

        Tree.Clear();
        ParentChoices.Clear();

        // Výchozí volba je vždy kořen seznamu (bez rodiče).
        ParentChoices.Add(LocationNode.Root);

        foreach (var loc in all)
        {
            var node = nodes[loc.Id];

            // A location whose parent id is missing from the list is shown as a root rather than
            // dropped; children keep the order GetAllAsync returned.
            if (loc.ParentId is { } pid && nodes.TryGetValue(pid, out var parent))
                parent.Children.Add(node);
            else
                Tree.Add(node);
        }

        // Volby rodiče řadíme do hloubky - vizuální strom pro nastavení podřízených.
        foreach (var root in Tree)
            AppendParentChoices(root, 0);

        HasTrays = all.Count > 0;

        // If the remembered location no longer exists, for example after a delete, the selection
        // is cleared instead.
        if (_selectedLocationId is { } keep && nodes.TryGetValue(keep, out var selected))
            await SelectLocationAsync(selected);
        else
        {
            HasSelection = false;
            _selectedLocationId = null;
        }
    }

    private void AppendParentChoices(LocationNode node, int depth)
    {
        // Each node is added before its children, so root A with child B and grandchild C gives
        // Root, A at depth 0, B at 1, C at 2.
        ParentChoices.Add(node.AsIndented(depth));
        foreach (var child in node.Children)
            AppendParentChoices(child, depth + 1);
    }

    /// <summary>
    /// Toggling empty slots rebuilds the grid; the refresh task is discarded because a property
    /// hook cannot await.
    /// </summary>
    partial void OnShowEmptySlotsChanged(bool value) => _ = RefreshSlotsAsync();

    [RelayCommand]
    private async Task CreateTray()
    {
        // Text that is not a number gives no capacity; "0" becomes 1 and "5000" becomes 1000.
        var cap = int.TryParse(NewTrayCapacity, out var c) ? (int?)Math.Clamp(c, 1, 1000) : null;
        // A choice whose Id is Guid.Empty counts as no parent, so the tray becomes a top-level
        // location.
        var parentId = NewTrayParent is { Id: var pid } && pid != Guid.Empty ? pid : (Guid?)null;
        var id = await _storage.CreateAsync(NewTrayName, ParseType(NewTrayType), cap, parentId);
        NewTrayName = "";
        // Set before the reload so LoadTreeAsync selects the new tray.
        _selectedLocationId = id;
        await LoadTreeAsync();
        _notify.Notify(L.T("TraysCreated"));
    }

    public async Task SelectLocationAsync(LocationNode node)
    {
        _selectedLocationId = node.Id;
        SelectedTrayName = node.Name;
        HasSelection = true;
        ShowPicker = false;
        // Boxes use 4 columns and every other type uses 5. The value only sets the grid layout.
        GridColumns = node.Type is StorageLocationType.Box ? 4 : 5;

        await RefreshSlotsAsync();
    }

    [RelayCommand]
    private async Task RenameSelected()
    {
        if (_selectedLocationId is not { } id) return;
        var cap = int.TryParse(NewTrayCapacity, out var c) ? (int?)Math.Clamp(c, 1, 1000) : null;
        // An empty name field keeps the current name, while type and capacity always come from the
        // form fields.
        var newName = string.IsNullOrWhiteSpace(NewTrayName) ? SelectedTrayName : NewTrayName;
        await _storage.RenameAsync(id, newName, ParseType(NewTrayType), cap);
        NewTrayName = "";
        await LoadTreeAsync();
        _notify.Notify(L.T("TraysUpdated"));
    }

    [RelayCommand]
    private async Task DeleteSelected()
    {
        if (_selectedLocationId is not { } id) return;
        // Nothing is deleted unless the user confirms the dialog.
        if (!await _dialog.ConfirmAsync(L.T("TraysDeleteTitle"), L.T("TraysDeleteMessage"))) return;
        await _storage.DeleteAsync(id);
        _selectedLocationId = null;
        await LoadTreeAsync();
        _notify.Notify(L.T("TraysDeleted"));
    }

    /// <summary>Přesune řadu pod jiného rodiče (drag-and-drop v navigaci).</summary>
    public async Task MoveLocationAsync(Guid id, Guid? targetParentId)
    {
        // Dropping a location onto itself is ignored.
        if (targetParentId is { } tid && id == tid) return;
        await _storage.MoveLocationAsync(id, targetParentId);
        await LoadTreeAsync();
    }

    private async Task RefreshSlotsAsync()
    {
        if (_selectedLocationId is not { } locId) return;

        // The loop relies on cards coming in ascending SortOrderInLocation: with orders 0 and 3 it
        // adds the card at 0, empty slots 1 and 2, then the card at 3. A card whose order is not
        // above the current position is simply placed at that position.
        var cards = (await _storage.GetLocationPostcardsAsync(locId)).ToList();
        var occupancy = await _storage.GetCapacityAsync(locId);

        Slots.Clear();
        var position = 0;
        foreach (var p in cards)
        {
            // Empty slots stand before a card picked into a later slot, so it shows where it was put.
            while (ShowEmptySlots && position < p.SortOrderInLocation)
                Slots.Add(new TraySlot(position++, null, null, null, "", null, null, isEmpty: true));
            Slots.Add(new TraySlot(position, p.Id, FrontImage(p), BackImage(p), Label(p),
                                   p.PageNumber, p.SlotNumber, isEmpty: false));
            position++;
        }

        // Prázdné podložky se ukáží přepnutím.
        if (ShowEmptySlots && occupancy.Capacity is { } capacity)
            for (var i = position; i < capacity; i++)
                Slots.Add(new TraySlot(i, null, null, null, "", null, null, isEmpty: true));

        // Without a capacity only the card count is shown; with one, count, capacity and free
        // slots.
        CapacityText = occupancy.Capacity is { } cap
            ? L.F("TraysCapacityFull", occupancy.Count, cap, occupancy.FreeSlots)
            : L.F("TraysCount", occupancy.Count);

        // The unassigned list is rebuilt on every refresh so the picker matches what was just
        // assigned or removed.
        var unassigned = await _storage.GetUnassignedAsync();
        Unassigned.Clear();
        foreach (var p in unassigned)
            Unassigned.Add(new PostcardChip(p.Id, Label(p), FrontImage(p)));
    }

    /// <summary>Klik na zásuvku: prázdná = výběr, plná = ZOOM v grafickém okně.</summary>
    public void SlotClicked(TraySlot slot)
    {
        // Clicks are ignored while no location is selected.
        if (_selectedLocationId is not { } _)
            return;

        if (slot.IsEmpty)
        {
            // Výběr konkrétní karty odloženého kusu - ne druhé umístění.
            _pendingSlotIndex = slot.Position;
            // The pending position is stored even when no unassigned cards exist; the picker just
            // stays closed.
            ShowPicker = Unassigned.Count > 0;
            return;
        }

        // A filled slot opens the zoom view with its front, back and label.
        ZoomImagePath = slot.ImagePath;
        ZoomBackImagePath = slot.BackImagePath;
        ZoomLabel = slot.Label;
        ZoomVisible = true;
    }

    /// <summary>Karta opouští zásuvku: odebrat z ní, ne smazat.</summary>
    public async Task RemoveFromTrayAsync(TraySlot slot)
    {
        if (slot.PostcardId is not { } id) return;
        // The card only loses its location; both reloads follow because the slot grid and the
        // tree's card counts change.
        await _storage.UnassignAsync(id);
        await RefreshSlotsAsync();
        await LoadTreeAsync();
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    public async Task PickPostcardAsync(PostcardChip chip)
    {
        if (_selectedLocationId is not { } locId) return;

        // The card takes the clicked slot's position as its order (none: the end); the pending
        // index is reset afterwards.
        await _storage.AssignAsync(chip.Id, locId, null, null, _pendingSlotIndex >= 0 ? _pendingSlotIndex : null);

        _pendingSlotIndex = -1;
        ShowPicker = false;
        await RefreshSlotsAsync();
        await LoadTreeAsync();
    }

    [RelayCommand]
    private void CancelPick() => ShowPicker = false;

    /// <summary>
    /// Přesune kartu na cílovou pozici aktuální zásuvky.
    /// Pokud je <paramref name="draggedId"/> v zásuvce, reorder uvnitř.
    /// </summary>
    public async Task ReorderAsync(Guid draggedId, Guid targetId)
    {
        if (_selectedLocationId is not { } locId || draggedId == targetId) return;

        // Only filled slots are taken, in displayed order, so empty gaps disappear from the saved
        // order.
        var ids = Slots.Where(s => !s.IsEmpty).Where(s => s.PostcardId.HasValue).Select(s => s.PostcardId!.Value).ToList();
        var from = ids.IndexOf(draggedId);
        var to = ids.IndexOf(targetId);
        // Nothing happens unless both cards are in this tray.
        if (from < 0 || to < 0) return;

        ids.RemoveAt(from);
        // Example: [A, B, C], A dropped on C gives from 0, to 2, and [B, C, A]; C dropped on A
        // gives [C, A, B].
        ids.Insert(to, draggedId);
        await _storage.ReorderAsync(locId, ids);
        await RefreshSlotsAsync();
    }

    /// <summary>
    /// Přenese odloženou kartu do aktuální zásuvky (drag & drop z Odložených na pravou stranu).
    /// `targetIndex` je pozice, kam ji vložit; null = na konec.
    /// </summary>
    public async Task DropUnassignedAsync(Guid postcardId, int? targetIndex)
    {
        if (_selectedLocationId is not { } locId) return;
        // A null targetIndex puts the card at the end; the tree reload updates its counts.
        await _storage.MovePostcardAsync(postcardId, locId, targetIndex);
        await RefreshSlotsAsync();
        await LoadTreeAsync();
    }

    /// <summary>
    /// Exportuje štítky podložky do textového souboru. Každý řádek je
    /// jeden štítek - vhodný k vytisknutí a přilepení na fyzickou podložku.
    /// </summary>
    [RelayCommand]
    private async Task ExportLabels()
    {
        if (_selectedLocationId is not { } locId) return;

        var cards = await _storage.GetLocationPostcardsAsync(locId);
        var sb = new StringBuilder();
        sb.AppendLine(L.F("TraysLabelsTitle", SelectedTrayName));
        sb.AppendLine(new string('-', 40));

        var row = 1;
        foreach (var c in cards)
        {
            // The suffix shows page and slot, just one of them, or nothing when neither is set.
            var page = c.PageNumber is { } p && c.SlotNumber is { } s
                ? L.F("TraysPageSlot", p, s)
                : c.PageNumber is { } pg ? L.F("TraysPageOnly", pg)
                : c.SlotNumber is { } sl ? L.F("TraysSlotOnly", sl)
                : "";
            // The row number is right-aligned in three characters, so rows read like "  1. Title".
            sb.AppendLine($"{row,3}. {Label(c)}{page}");
            row++;
        }

        // An empty tray still gets a file, with a line saying it has no cards.
        if (cards.Count == 0)
            sb.AppendLine(L.T("TraysLabelsEmpty"));

        // The tray name goes into the suggested file name only after Sanitize.
        var path = await _dialog.SaveFileAsync(L.T("TraysLabelsFile") + "_" + Sanitize(SelectedTrayName), "txt", L.T("DlgTextFile"));
        // A null path means the save dialog was cancelled, so nothing is written.
        if (path is null) return;

        await File.WriteAllTextAsync(path, sb.ToString());
        _notify.Notify(L.T("TraysLabelsExported"));
    }

    /// <summary>
    /// Every character that is not a letter or digit becomes '_', so "Box 2/A" becomes "Box_2_A".
    /// </summary>
    private static string Sanitize(string s) =>
        new(s.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

    /// <summary>
    /// The catalog type's title comes first, then the inventory number, then a fixed text for a
    /// card with neither.
    /// </summary>
    private static string Label(PostcardDesk.Core.Entities.CollectionPostcard c) =>
        c.PostcardType?.Title
        ?? (string.IsNullOrWhiteSpace(c.InventoryNumber) ? L.T("TraysCardNoRecord") : c.InventoryNumber!);

    /// <summary>Nejdřív vlastní skenovaný záznam, jinak přiložený katalogový snímek.</summary>
    private static string? FrontImage(PostcardDesk.Core.Entities.CollectionPostcard c) =>
        c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)?.LocalPath
        ?? c.Images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
        ?? c.PostcardType?.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.LocalPath
        ?? c.PostcardType?.Images.FirstOrDefault()?.LocalPath;

    /// <summary>
    /// Unlike FrontImage, it never falls back to a user image of another face or to a catalog image
    /// with no back face.
    /// </summary>
    private static string? BackImage(PostcardDesk.Core.Entities.CollectionPostcard c) =>
        c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back)?.LocalPath
        ?? c.PostcardType?.Images.FirstOrDefault(i => i.Face == PostcardFace.Back)?.LocalPath;

    /// <summary>Převede vybranou hodnotu z comboboxu zpět na skutečný enum.</summary>
    private StorageLocationType ParseType(string label)
    {
        // A label not in the list falls back to Drawer.
        var index = Array.IndexOf(StorageTypes, label);
        return index < 0 ? StorageLocationType.Drawer : CatalogTerms.StorageTypes[index];
    }

    /// <summary>Lokalizovaný popisek druhu.</summary>
    internal static string TypeLabel(StorageLocationType t) => CatalogTerms.StorageType(t);
}
