using System.Collections.ObjectModel;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostcardDesk.Core.Entities;
using PostcardDesk.Infrastructure.Services;

namespace PostcardDesk.App.ViewModels;

/// <summary>Пункт поля «дефекты» (чекбокс + степень повреждения).</summary>
public partial class DefectItem : ObservableObject
{
    /// <summary>Подпись дефекта.</summary>
    [ObservableProperty] private string label = "";
    /// <summary>Дефект присутствует.</summary>
    [ObservableProperty] private bool isPresent;

    /// <summary>Степени повреждения для этого дефекта.</summary>
    public string[] Severities => Labels.DefectSeverities;

    /// <summary>Выбранная степень (0–4).</summary>
    [ObservableProperty] private int severityIndex;
}

/// <summary>ViewModel полного редактирования карточки коллекции.</summary>
public partial class CollectionPostcardEditViewModel : ObservableObject
{
    /// <summary>
    /// Services stay as injected for the lifetime of the edit view; nothing here replaces them.
    /// </summary>
    private readonly CollectionService _collections;
    private readonly PostcardService _postcards;
    private readonly IPdfExportService _pdf;
    private readonly AppEvents _events;
    /// <summary>
    /// Closing is left to the owner; the argument is a card id or null, and the owner decides what
    /// it navigates to.
    /// </summary>
    private readonly Func<Guid?, Task> _close;

    /// <summary>Тема.</summary>
    [ObservableProperty] private string? themeName;
    /// <summary>Категории темы (для выбора/свободного ввода темы).</summary>
    public ObservableCollection<string> ThemeSuggestions => CatalogThemes.Categories;

    /// <summary>Была в употреблении.</summary>
    [ObservableProperty] private bool isUsed;
    /// <summary>С текстом/описанием.</summary>
    [ObservableProperty] private bool isWritten;
    /// <summary>С маркой.</summary>
    [ObservableProperty] private bool hasStamp;
    /// <summary>Текст штемпеля (пусто = не проставлялся).</summary>
    [ObservableProperty] private string? postmarkText;

    /// <summary>Фамилия и имя отправителя.</summary>
    [ObservableProperty] private string? senderName;
    /// <summary>Получатель.</summary>
    [ObservableProperty] private string? recipientName;
    /// <summary>Расшифровка текста на открытке.</summary>
    [ObservableProperty] private string? messageTranscription;

    /// <summary>Возможные степени состояния (0–5).</summary>
    public string[] Grades => Labels.Grades;
    /// <summary>Выбранная степень состояния.</summary>
    [ObservableProperty] private string? grade;
    /// <summary>Чекбоксы дефектов с градацией.</summary>
    public ObservableCollection<DefectItem> Defects { get; } = new();
    /// <summary>Комментарии к состоянию.</summary>
    [ObservableProperty] private string? conditionNotes;

    /// <summary>Цена (текст).</summary>
    [ObservableProperty] private string? purchasePriceText;
    /// <summary>Валюта.</summary>
    [ObservableProperty] private string? purchaseCurrency;
    /// <summary>Дата покупки.</summary>
    [ObservableProperty] private DateTimeOffset? purchaseDate;
    /// <summary>Продавец.</summary>
    [ObservableProperty] private string? seller;
    /// <summary>Оценочная цена (текст).</summary>
    [ObservableProperty] private string? estimatedValueText;

    /// <summary>Заметки.</summary>
    [ObservableProperty] private string? notes;

    /// <summary>Избранная.</summary>
    [ObservableProperty] private bool isFavorite;
    /// <summary>Дубликат.</summary>
    [ObservableProperty] private bool isDuplicate;
    /// <summary>На продажу.</summary>
    [ObservableProperty] private bool isForSale;
    /// <summary>На обмен.</summary>
    [ObservableProperty] private bool isForTrade;

    /// <summary>Режим редактирования существующей карточки (иначе — добавление).</summary>
    [ObservableProperty] private bool isEdit;

    /// <summary>Создаёт ViewModel.</summary>
    public CollectionPostcardEditViewModel(CollectionService collections, PostcardService postcards,
        IPdfExportService pdf, AppEvents events, Func<Guid?, Task> close)
    {
        _collections = collections;
        _postcards = postcards;
        _pdf = pdf;
        _events = events;
        _close = close;
        // Exactly three defect rows are built, in the order of the first three entries of
        // Labels.DefectKeys, so any code that reads Defects by position relies on that order.
        Defects.Add(new DefectItem { Label = Loc.Default.Get(Labels.DefectKeys[0]) });
        Defects.Add(new DefectItem { Label = Loc.Default.Get(Labels.DefectKeys[1]) });
        Defects.Add(new DefectItem { Label = Loc.Default.Get(Labels.DefectKeys[2]) });
        // The CanSave predicate is only re-checked when SaveCommand is told its state changed, so
        // whatever changes CanSave must trigger that notification or the button stays as it was.
        SaveCommand = new AsyncRelayCommand(SaveAsync, () => CanSave);
        // CancelCommand is synchronous, so the task from CloseAndNotify is discarded, and anything
        // it throws is never observed by this command.
        CancelCommand = new RelayCommand(() => _ = CloseAndNotify());
        // Delete and export are always enabled here; any limit to edit mode has to come from the
        // view or from inside the handler.
        DeleteCommand = new AsyncRelayCommand(DeleteCardAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    /// <summary>Команда сохранения карточки.</summary>
    public IAsyncRelayCommand SaveCommand { get; }

    /// <summary>Команда отмены.</summary>
    public IRelayCommand CancelCommand { get; }

    /// <summary>Команда удаления карточки (только в режиме редактирования).</summary>
    public IAsyncRelayCommand DeleteCommand { get; }

    /// <summary>Команда экспорта карточки в PDF.</summary>
    public IAsyncRelayCommand ExportPdfCommand { get; }
}
