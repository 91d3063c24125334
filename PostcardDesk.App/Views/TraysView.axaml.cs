/*
 * Connects a tray tree, its slots and postcard chips to a TraysViewModel taken from DataContext,
 * using selection changes, clicks and in-process drag-and-drop. A left-button press on a tree node
 * or an occupied slot starts a Move drag that carries the item's Guid as a string under one of two
 * custom formats. Drag-over accepts only those two formats. On drop, the Guid is parsed back, the
 * target is found by walking up from the drop source, and the matching view-model call is made.
 * Each handler does nothing when DataContext is not a TraysViewModel.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using PostcardDesk.App.Converters;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Views;

public partial class TraysView : UserControl
{
    // Custom formats keep tray drags separate from the card carousel's drags.
    static readonly DataFormat<string> LocationFormat = DataFormat.CreateInProcessFormat<string>("postcarddesk-location");
    static readonly DataFormat<string> PostcardFormat = DataFormat.CreateInProcessFormat<string>("postcarddesk-postcard");

    public TraysView()
    {
        InitializeComponent();

        // The handlers are registered on the whole control, so drops over any tree node or slot
        // inside it reach OnDrop.
        AddHandler(DragDrop.DropEvent, OnDrop);
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
    }

    void OnTreeSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is TraysViewModel vm && sender is TreeView { SelectedItem: LocationNode node })
            vm.SelectLocationAsync(node);
    }

    async void OnNodePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        if (!point.Properties.IsLeftButtonPressed)
            return; // right/middle clicks never drag

        if (sender is not Control c || c.DataContext is not LocationNode node)
            return;

        var data = new DataTransfer();
        data.Add(DataTransferItem.Create(LocationFormat, node.Id.ToString()));
        await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Move);
    }

    async void OnSlotPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        if (!point.Properties.IsLeftButtonPressed)
            return;

        // Only a slot with IsEmpty false and a non-null PostcardId starts a drag, so a press on an
        // empty slot starts no drag and still reaches its click.
        if (sender is not Control c || c.DataContext is not TraySlot { IsEmpty: false, PostcardId: { } id })
            return;

        var data = new DataTransfer();
        data.Add(DataTransferItem.Create(PostcardFormat, id.ToString()));
        await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Move);
    }

    void OnDragOver(object? sender, DragEventArgs e)
    {
        e.DragEffects = e.DataTransfer.Contains(LocationFormat) || e.DataTransfer.Contains(PostcardFormat)
            ? DragDropEffects.Move
            : DragDropEffects.None;
    }

    void OnDrop(object? sender, DragEventArgs e)
    {
        if (DataContext is not TraysViewModel vm)
            return;

        // A tray reparents onto whatever node it was dropped on.
        if (Guid.TryParse(e.DataTransfer.TryGetValue(LocationFormat), out var locationId))
        {
            // FindNode yields null when the drop lands outside every node, so MoveLocationAsync
            // receives a null parent id.
            LocationNode? target = FindNode(e.Source as Control);
            vm.MoveLocationAsync(locationId, target?.Id);
            e.Handled = true;
            return;
        }

        if (Guid.TryParse(e.DataTransfer.TryGetValue(PostcardFormat), out var postcardId))
        {
            TraySlot? slot = FindSlot(e.Source as Control);
            // A drop on an occupied slot reorders against that slot's postcard. A drop on an empty
            // slot passes the slot's Position, and a drop on no slot at all passes null.
            if (slot?.PostcardId is { } occupant)
                vm.ReorderAsync(postcardId, occupant);
            else
                vm.DropUnassignedAsync(postcardId, slot?.Position);
            e.Handled = true;
        }
    }

    static LocationNode? FindNode(Control? source)
    {
        // The walk starts at the element under the pointer and follows Parent upward. It returns
        // the closest node in DataContext, or null once it passes the root.
        for (Control? c = source; c is not null; c = c.Parent as Control)
            if (c.DataContext is LocationNode node)
                return node;
        return null;
    }

    static TraySlot? FindSlot(Control? source)
    {
        // This is the same upward walk as FindNode, but it stops at the first TraySlot, which can
        // be empty.
        for (Control? c = source; c is not null; c = c.Parent as Control)
            if (c.DataContext is TraySlot slot)
                return slot;
        return null;
    }

    void OnSlotClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: TraySlot slot } && DataContext is TraysViewModel vm)
            vm.SlotClicked(slot);
    }

    void OnDeleteSlot(object? sender, RoutedEventArgs e)
    {
        e.Handled = true; // don't let the slot's own click handler fire too
        if (sender is Control { DataContext: TraySlot slot } && DataContext is TraysViewModel vm)
            vm.RemoveFromTrayAsync(slot);
    }

    void OnPickPostcard(object? sender, RoutedEventArgs e)
    {
        // Only senders whose DataContext is a PostcardChip trigger a pick.
        if (sender is Control { DataContext: PostcardChip chip } && DataContext is TraysViewModel vm)
            vm.PickPostcardAsync(chip);
    }
}
