/*
 * Lists the postcard types marked as wanted and lets the user open one, jump to the catalogue or
 * take a type off the wishlist. Loading starts in the constructor without being awaited, so Items
 * fills later. IsEmpty and Summary are recomputed after every change to Items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.App.ViewModels;

/// <summary>Les typologies marquées « à acquérir », partout dans l'app.</summary>
public partial class WishlistViewModel : ViewModelBase
{
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _summary = "";

    public ObservableCollection<PostcardTypeListItem> Items { get; } = new();

    public WishlistViewModel(IWishlistService wishlist, IServiceProvider sp, NavigationService navigation)
    {
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        // The constructor returns before the data arrives.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var types = await _wishlist.GetWantedAsync();
        // Cleared first so a repeated load does not duplicate entries.
        Items.Clear();
        foreach (var t in types)
            Items.Add(new PostcardTypeListItem(t, null, null, true));
        IsEmpty = Items.Count == 0;
        Summary = L.F("WishSummary", Items.Count);
    }

    [RelayCommand]
    private void OpenCatalogue()
    {
        _navigation.Navigate(_sp.GetRequiredService<CatalogueViewModel>());
    }

    /// <summary>Un clic sur un modèle de la liste le montre (et permet de le retirer).</summary>
    [RelayCommand]
    public void Open(PostcardTypeListItem item)
    {
        // item.Id is passed as an explicit constructor argument; the other dependencies come from
        // the container.
        var vm = ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, item.Id);
        _navigation.Navigate(vm);
    }

    [RelayCommand]
    private async Task Remove(PostcardTypeListItem? item)
    {
        // A missing command parameter is ignored.
        if (item is null) return;
        // The change is saved first; the item leaves the list only after SetWantedAsync completes,
        // so if it throws the list still shows the item.
        await _wishlist.SetWantedAsync(item.Id, false);
        Items.Remove(item);
        IsEmpty = Items.Count == 0;
        Summary = L.F("WishSummary", Items.Count);
    }
}
