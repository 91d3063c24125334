using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core.Collection;

namespace PostcardDesk.App.ViewModels;

/// <summary>Écran « Échanges » : cartes à vendre, à échanger ou en double.</summary>
public partial class ExchangesViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private string _summary = "";

    public ObservableCollection<CollectionListItem> Items { get; } = new();

    public ExchangesViewModel(ICollectionService collection, NavigationService navigation, IServiceProvider sp)
    {
        _collection = collection;
        _navigation = navigation;
        _sp = sp;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var cards = await _collection.GetForSaleAsync();
        Items.Clear();
        foreach (var card in cards)
        {
            Items.Add(new CollectionListItem(card));
        }

        IsEmpty = Items.Count == 0;
        Summary = L.F("ExchSummary", Items.Count);
    }

    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        if (item is null)
        {
            return;
        }

        _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionPostcardDetailViewModel>(_sp, item.Id));
    }
}
