/*
 * Holds the fixed display data for one position of a tray; IsEmpty is passed in, not derived from
 * PostcardId. PageSlotText shows page 3, slot 2 as "p.3·2", page only as "p.3", slot only through
 * the localized TraysSlotShort text, and nothing when both are null.
 */
using System;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Pdf;

namespace PostcardDesk.App.ViewModels;

/// <summary>Une case du plateau. PostcardId null = position libre.</summary>
public class TraySlot
{
    public int Position { get; }
    public Guid? PostcardId { get; }
    public string? ImagePath { get; }
    public string? BackImagePath { get; }
    public string Label { get; }
    public int? PageNumber { get; }
    public int? SlotNumber { get; }
    public bool IsEmpty { get; }
    /// <summary>
    /// A whitespace-only path counts as no image. ShowPlaceholder is true only for an occupied slot
    /// where neither front nor back has a path.
    /// </summary>
    public bool HasImage => !string.IsNullOrWhiteSpace(ImagePath);
    public bool HasBack => !string.IsNullOrWhiteSpace(BackImagePath);
    /// <summary>Aucune image dispo : on montre la place de la photo.</summary>
    public bool ShowPlaceholder => !IsEmpty && !HasImage && !HasBack;

    /// <summary>Lisible en un coup d'œil, sans deviner le sens de la page.</summary>
    public string PageSlotText => PageNumber is { } p && SlotNumber is { } s ? $"p.{p}·{s}"
        : PageNumber is { } p2 ? $"p.{p2}"
        : SlotNumber is { } s2 ? L.F("TraysSlotShort", s2)
        : "";

    public TraySlot(int position, Guid? postcardId, string? imagePath, string? backImagePath, string label, int? pageNumber, int? slotNumber, bool isEmpty)
    {
        Position = position;
        PostcardId = postcardId;
        ImagePath = imagePath;
        BackImagePath = backImagePath;
        Label = label;
        PageNumber = pageNumber;
        SlotNumber = slotNumber;
        IsEmpty = isEmpty;
    }
}
