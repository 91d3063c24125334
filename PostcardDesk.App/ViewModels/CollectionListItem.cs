/*
 * Builds one collection row from a postcard and its optional catalog type, computing display text
 * and image once; only the favorite flag notifies later changes.
 */
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.App.ViewModels;

/// <summary>Element listy kolekcji — dane do kafelka w trybie siatki i wiersza w trybie listy.</summary>
public partial class CollectionListItem : ObservableObject
{
    public Guid Id { get; }

    public Guid? PostcardTypeId { get; }

    public string Title { get; }

    public string Publisher { get; }

    public string PlaceAndDate { get; }

    public string Grade { get; }

    [ObservableProperty] private bool _isFavorite;

    public bool IsUsed { get; }

    public string? FrontImagePath { get; }

    public bool HasImage => !string.IsNullOrWhiteSpace(FrontImagePath);

    public CollectionListItem(CollectionPostcard c)
    {
        Id = c.Id;
        PostcardTypeId = c.PostcardTypeId;
        var type = c.PostcardType;
        // Without a linked type, the title falls back to a localized label chosen by
        // IsUnidentified.
        Title = type?.Title ?? (c.IsUnidentified ? L.T("CardToIdentify") : L.T("CardNoRecord"));
        Publisher = type?.Publisher?.Name ?? type?.PublisherReference ?? "";
        // Blank parts are dropped, so a place without a date yields just the place, with no stray
        // comma.
        PlaceAndDate = string.Join(", ", new[] { type?.Place?.Name, type?.DateDisplay }
            .Where(s => !string.IsNullOrWhiteSpace(s))!);
        Grade = CatalogTerms.Grade(c.OverallGrade);
        _isFavorite = c.IsFavorite;
        IsUsed = c.IsUsed;
        // Prefers the user's own front image, then any user-owned image, then the type's front
        // image, then any type image; null leaves HasImage false.
        FrontImagePath = c.Images.FirstOrDefault(i => i.Face == PostcardFace.Front && i.IsUserOwned)?.LocalPath
            ?? c.Images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
            ?? type?.Images.FirstOrDefault(i => i.Face == PostcardFace.Front)?.LocalPath
            ?? type?.Images.FirstOrDefault()?.LocalPath;
    }
}
