using System.Collections.ObjectModel;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.Core.Entities;
using PostcardDesk.Infrastructure.Catalog;
using PostcardDesk.Infrastructure.Services;

namespace PostcardDesk.App.ViewModels;

/// <summary>Сортировка открыток.</summary>
public enum SortMode { PurchaseNewest, PurchaseOldest, CreatedNewest, CreatedOldest, Title, Country, City, Year }

/// <summary>Элемент списка открыток.</summary>
public partial class CollectionListItem : ObservableObject
{
    /// <summary>ID открытки.</summary>
    public Guid PostcardId { get; init; }
    /// <summary>Отображаемое название.</summary>
    public string Title { get; init; } = "";
    /// <summary>Страна.</summary>
    public string? Country { get; init; }
    /// <summary>Город.</summary>
    public string? City { get; init; }
    /// <summary>Год.</summary>
    public int? Year { get; init; }
    /// <summary>Путь к главному изображению.</summary>
    public string? FrontImagePath { get; init; }
    /// <summary>Избранная.</summary>
    [ObservableProperty] private bool isFavorite;

    /// <summary>Есть изображение.</summary>
    public bool HasImage => FrontImagePath is not null;
    /// <summary>Страна, город и год одной строкой.</summary>
    public string? PlaceAndDate => Joined(Country, City, Year);

    /// <summary>
    /// Empty or whitespace-only country and city are skipped, but the year is added whenever it has
    /// a value, including zero. For example, "France", blank, 1905 gives "France · 1905", and all
    /// three missing gives null rather than an empty string.
    /// </summary>
    private static string? Joined(string? country, string? city, int? year)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(country)) parts.Add(country!);
        if (!string.IsNullOrWhiteSpace(city)) parts.Add(city!);
        // The year is formatted with the current culture, which for plain integers gives digits
        // only.
        if (year is { } y) parts.Add(y.ToString());
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }
}

/// <summary>ViewModel страницы списка коллекции.</summary>
public partial class CollectionViewModel : ObservableObject
{
    /// <summary>
    /// Every service is required by the constructor and kept for the life of the page; OnEdit is
    /// the only dependency assigned later.
    /// </summary>
    private readonly CollectionService _collections;
    private readonly PostcardService _postcards;
    private readonly UserSettingsService _settings;
    private readonly IFilePickerService _picker;
    private readonly IFileLauncher _launcher;
    private readonly IPdfExportService _pdf;
    private readonly IPurchaseExportService _purchaseExport;
    private readonly INoteLinkLauncher _noteLinks;
    private readonly AppEvents _events;

    /// <summary>Навигация к редактированию карточки (вызывается ShellViewModel).</summary>
    public Func<Guid?, Task>? OnEdit { get; set; }

    /// <summary>Заголовок страницы.</summary>
    [ObservableProperty] private string? title;
    /// <summary>Сводка по коллекции.</summary>
    [ObservableProperty] private string? summary;

    /// <summary>Строка поиска.</summary>
    [ObservableProperty] private string? query;

    /// <summary>Панель фильтров.</summary>
    public FilterPanelViewModel Filters { get; } = new();

    /// <summary>Список пуст.</summary>
    [ObservableProperty] private bool isEmpty;

    /// <summary>Открытки списка.</summary>
    public ObservableCollection<CollectionListItem> Items { get; } = new();

    /// <summary>Выбранная открытка.</summary>
    [ObservableProperty] private CollectionListItem? selectedItem;

    /// <summary>Есть выбранная открытка.</summary>
    [ObservableProperty] private bool hasSelection;

    /// <summary>Показывается оборотная сторона.</summary>
    [ObservableProperty] private bool detailShowBack;
    /// <summary>Путь к изображению лицевой стороны.</summary>
    [ObservableProperty] private string? detailFrontImagePath;
    /// <summary>
    /// These detail fields describe the current preview; DetailHasBack lets the view hide the
    /// back-side toggle when a card has no back image.
    /// </summary>
    [ObservableProperty] private string? detailBackImagePath;
    [ObservableProperty] private bool detailHasBack;
    [ObservableProperty] private string? detailTitle;
    [ObservableProperty] private string? detailCountry;
    [ObservableProperty] private string? detailCity;

    /// <summary>Команда добавления открытки.</summary>
    public IRelayCommand AddCommand { get; }
    /// <summary>Команда показа лицевой стороны.</summary>
    public IRelayCommand ShowRectoCommand { get; }
    /// <summary>Команда показа оборотной стороны.</summary>
    public IRelayCommand ShowVersoCommand { get; }
    /// <summary>Команда открытия увеличенного изображения.</summary>
    public IRelayCommand<string?> ShowZoomCommand { get; }
    /// <summary>Команда закрытия увеличенного изображения.</summary>
    public IRelayCommand CloseZoomCommand { get; }

    /// <summary>Создаёт ViewModel.</summary>
    public CollectionViewModel(
        CollectionService collections, PostcardService postcards,
        UserSettingsService settings,
        IFilePickerService picker, IFileLauncher launcher,
        IPdfExportService pdf,
        IPurchaseExportService purchaseExport,
        INoteLinkLauncher noteLinks,
        AppEvents events)
    {
        _collections = collections;
        _postcards = postcards;
        _settings = settings;
        _picker = picker;
        _launcher = launcher;
        _pdf = pdf;
        _purchaseExport = purchaseExport;
        _noteLinks = noteLinks;
        _events = events;

        // AddCommand does nothing while OnEdit is still unset. Passing null asks for a new card
        // rather than the edit of an existing one, and the returned task is discarded, so errors
        // from navigation are not observed here.
        AddCommand = new RelayCommand(() => _ = OnEdit?.Invoke(null));
        // Recto and verso only flip DetailShowBack; neither one checks DetailHasBack, so showing
        // the back of a card without one is allowed.
        ShowRectoCommand = new RelayCommand(() => DetailShowBack = false);
        ShowVersoCommand = new RelayCommand(() => DetailShowBack = true);
        // The zoom commands have empty bodies and change no state.
        ShowZoomCommand = new RelayCommand<string?>(_ => { });
        CloseZoomCommand = new RelayCommand(() => { });
    }

    /// <summary>
    /// HasSelection is derived only from SelectedItem here, so setting HasSelection directly can
    /// leave it out of step with the selection.
    /// </summary>
    partial void OnSelectedItemChanged(CollectionListItem? value) => HasSelection = value is not null;
}
