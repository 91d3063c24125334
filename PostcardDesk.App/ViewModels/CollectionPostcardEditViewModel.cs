/*
 * Backs the form that creates or edits one card in the personal collection. The constructor starts
 * LoadAsync without awaiting it; LoadAsync fills the autocomplete lists, then either copies an
 * existing card into the form fields or suggests an inventory number and, when a catalogue type id
 * was given, shows that type's header and title. Save builds a new CollectionPostcard from the
 * fields, first upserting a custom type record when no catalogue type is linked, then adds or
 * updates the card, stores only the photos picked on this screen, and rewrites the defect list.
 * The picked flags and rotation counters are shared by the pick, rotate and save commands. Save
 * and Cancel return to the collection view, and Delete does the same once it has deleted the card
 * or when there is no card yet.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Images;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Création / édition d'une carte de la collection personnelle.
/// </summary>
public partial class CollectionPostcardEditViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly Core.Pdf.IPostcardPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Kept so that NavigateToCollection can resolve a CollectionViewModel at the moment of
    /// navigating.
    /// </summary>
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Null while the card is new. Save sets it after AddAsync, and Delete and ExportPdf use it to
    /// tell whether a saved card exists.
    /// </summary>
    private Guid? _postcardId;
    /// <summary>
    /// Link to a catalogue type. While it is null, Save keeps the descriptive fields in a custom
    /// type record, and a card with no title is flagged as unidentified.
    /// </summary>
    private Guid? _postcardTypeId;
    /// <summary>
    /// True only for a photo chosen on this screen, either through the picker or from the initial
    /// photo. A photo loaded from the stored card leaves these flags false, so Save does not store
    /// it again and the rotate commands ignore it.
    /// </summary>
    private bool _frontPicked;
    private bool _backPicked;
    private readonly string? _initialFrontPhotoPath;

    [ObservableProperty] public partial string PageTitle { get; set; } = L.T("TipAddCard");
    [ObservableProperty] public partial bool IsEdit { get; set; }
    [ObservableProperty] public partial string TypeTitle { get; set; } = L.T("CardToIdentify");
    [ObservableProperty] public partial string TypeSubtitle { get; set; } = "";

    /// <summary>
    /// A computed property, so nothing raises its change automatically. LoadAsync raises it once,
    /// after _postcardTypeId may have been replaced by the loaded card.
    /// </summary>
    public bool IsCatalogLinked => _postcardTypeId is not null;
    private Guid? _customTypeId; // carte au catalogue hors ligne rattachée comme type perso
    private CollectionPostcard? _stored; // la carte chargée : le formulaire garde son rangement

    // Édition
    [ObservableProperty] public partial string Title { get; set; } = "";
    [ObservableProperty] public partial string InventoryNumber { get; set; } = "";
    [ObservableProperty] public partial string PublisherName { get; set; } = "";
    [ObservableProperty] public partial string PlaceName { get; set; } = "";
    [ObservableProperty] public partial string SeriesName { get; set; } = "";
    [ObservableProperty] public partial string SeriesNumber { get; set; } = "";
    [ObservableProperty] public partial string ThemeName { get; set; } = "";

    public ObservableCollection<string> PublisherSuggestions { get; } = [];
    public ObservableCollection<string> PlaceSuggestions { get; } = [];
    public ObservableCollection<string> SeriesSuggestions { get; } = [];
    public ObservableCollection<string> ThemeSuggestions { get; } = [];

    [ObservableProperty] public partial bool IsUsed { get; set; }
    [ObservableProperty] public partial bool IsWritten { get; set; }
    [ObservableProperty] public partial bool HasStamp { get; set; }
    [ObservableProperty] public partial string PostmarkText { get; set; } = "";
    [ObservableProperty] public partial string SenderName { get; set; } = "";
    [ObservableProperty] public partial string RecipientName { get; set; } = "";
    [ObservableProperty] public partial string MessageTranscription { get; set; } = "";

    /// <summary>
    /// Display labels in the same order as CatalogTerms.Grades. ParseGrade relies on that order to
    /// map a label's index back to its enum value.
    /// </summary>
    public string[] Grades { get; } = CatalogTerms.Grades.Select(CatalogTerms.Grade).ToArray();
    [ObservableProperty] public partial string Grade { get; set; } = CatalogTerms.Grade(PostcardGrade.Good);
    [ObservableProperty] public partial string ConditionNotes { get; set; } = "";

    public ObservableCollection<DefectItem> Defects { get; } = DefectItem.BuildCatalog();

    [ObservableProperty] public partial string PurchasePriceText { get; set; } = "";
    /// <summary>
    /// Also used as EstimatedCurrency on save, so the purchase price and the estimate always share
    /// one currency.
    /// </summary>
    [ObservableProperty] public partial string PurchaseCurrency { get; set; } = "EUR";
    [ObservableProperty] public partial DateTimeOffset? PurchaseDate { get; set; }
    [ObservableProperty] public partial string EstimatedValueText { get; set; } = "";
    [ObservableProperty] public partial string Seller { get; set; } = "";
    [ObservableProperty] public partial string Notes { get; set; } = "";
    [ObservableProperty] public partial bool IsFavorite { get; set; }
    [ObservableProperty] public partial bool IsForSale { get; set; }
    [ObservableProperty] public partial bool IsForTrade { get; set; }
    [ObservableProperty] public partial bool IsDuplicate { get; set; }
    [ObservableProperty] public partial bool IsUnidentified { get; set; }

    /// <summary>
    /// NotifyPropertyChangedFor keeps HasFrontPhoto in step, so the view updates when a path is set
    /// or cleared.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasFrontPhoto))] public partial string? FrontImagePath { get; set; }
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasBackPhoto))] public partial string? BackImagePath { get; set; }
    public bool HasFrontPhoto => !string.IsNullOrWhiteSpace(FrontImagePath);
    public bool HasBackPhoto => !string.IsNullOrWhiteSpace(BackImagePath);
    /// <summary>
    /// Each counter cycles from 0 to 3 through the rotate commands and is reset to 0 by a new pick.
    /// It is passed with the path to SaveCollectionImageAsync when the photo is stored.
    /// </summary>
    private int _frontRotation, _backRotation;

    public CollectionPostcardEditViewModel(
        Guid? postcardId,
        Guid? fromPostcardTypeId,
        ICollectionService collection,
        ICatalogueService catalogue,
        IImageStorage imageStorage,
        Core.Pdf.IPostcardPdfGenerator pdf,
        DialogService dialog,
        NavigationService navigation,
        NotificationService notifications,
        IServiceProvider sp,
        string? initialFrontPhotoPath = null)
    {
        _postcardId = postcardId;
        _postcardTypeId = fromPostcardTypeId;
        _initialFrontPhotoPath = initialFrontPhotoPath;
        _collection = collection;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // The constructor cannot await, so it discards the task. The form first shows its default
        // values and fills in as each awaited call completes.
        _ = LoadAsync();
    }

    /// <summary>
    /// Resolves every dependency from the provider. Leaving both ids null opens a blank new card,
    /// and fromPostcardTypeId links the new card to a catalogue type.
    /// </summary>
    public static CollectionPostcardEditViewModel Create(
        IServiceProvider sp, Guid? collectionPostcardId = null, Guid? fromPostcardTypeId = null, string? initialFrontPhotoPath = null)
        => new(
            collectionPostcardId, fromPostcardTypeId, sp.GetRequiredService<ICollectionService>(),
            sp.GetRequiredService<ICatalogueService>(), sp.GetRequiredService<IImageStorage>(),
            sp.GetRequiredService<Core.Pdf.IPostcardPdfGenerator>(),
            sp.GetRequiredService<DialogService>(), sp.GetRequiredService<NavigationService>(),
            sp.GetRequiredService<NotificationService>(), sp, initialFrontPhotoPath);

    private async Task LoadAsync()
    {
        // Runs before the card is loaded, so the suggestion lists are filled whatever the outcome
        // of the rest.
        await LoadSuggestionsAsync();

        if (_postcardId is { } id)
        {
            CollectionPostcard? c = await _collection.GetByIdAsync(id);
            if (c is not null)
            {
                await PopulateFromAsync(c);
            }

            // Set whenever an id was given, even if GetByIdAsync returned no card.
            IsEdit = true;
            PageTitle = L.T("EditTitleEdit");
        }
        else
        {
            // Nouvelle carte : numéro d'inventaire suggéré
            InventoryNumber = await _collection.SuggestInventoryNumberAsync();
            // The catalogue header is shown only for a new card. For an existing card,
            // PopulateFromAsync takes the type from the stored card.
            if (_postcardTypeId is { } typeId)
            {
                PostcardType? type = await _catalogue.GetByIdAsync(typeId);
                if (type is not null)
                {
                    SetTypeHeader(type);
                    Title = type.Title;
                }
            }
        }

        OnPropertyChanged(nameof(IsCatalogLinked));
        // "Identifier" depuis Accueil : la photo déjà ajoutée devient la photo avant, à cataloguer.
        if (!string.IsNullOrWhiteSpace(_initialFrontPhotoPath))
        {
            FrontImagePath = _initialFrontPhotoPath;
            _frontPicked = true;
            IsUnidentified = true;
        }
    }

    private async Task LoadSuggestionsAsync()
    {
        // Items are appended to lists that start empty, because this view model loads them only
        // once.
        foreach (string v in await _catalogue.GetPublishersAsync()) PublisherSuggestions.Add(v);
        foreach (string v in await _catalogue.GetPlaceNamesAsync()) PlaceSuggestions.Add(v);
        foreach (string v in await _catalogue.GetSeriesNamesAsync()) SeriesSuggestions.Add(v);
        foreach (string v in await _catalogue.GetThemeNamesAsync()) ThemeSuggestions.Add(v);
    }

    private async Task PopulateFromAsync(CollectionPostcard c)
    {
        // Replaces the type id given to the constructor with the stored card's link, which can be
        // null for a card outside the catalogue.
        _postcardTypeId = c.PostcardTypeId;
        _customTypeId = c.CustomPostcardTypeId;
        _stored = c;
        // The catalogue title takes precedence. The custom record below fills the title only when
        // it is still blank.
        if (c.PostcardType is not null)
        {
            SetTypeHeader(c.PostcardType);
            Title = c.PostcardType.Title;
        }

        // Carte hors ligne : pré-remplit titre et métadonnées depuis la fiche "perso"
        if (_customTypeId is { } customId &&
            await _collection.GetCustomTypeAsync(customId) is { } custom)
        {
            // Only the title depends on the catalogue type. The publisher, place, series and theme
            // fields are always taken from the custom record when there is one.
            if (string.IsNullOrWhiteSpace(Title))
            {
                Title = custom.Title;
            }

            PublisherName = custom.PublisherName ?? "";
            PlaceName = custom.PlaceText ?? "";
            SeriesName = custom.SeriesName ?? "";
            SeriesNumber = custom.SeriesNumber ?? "";
            ThemeName = custom.Keywords ?? "";
        }

        InventoryNumber = c.InventoryNumber;
        IsUsed = c.IsUsed;
        IsWritten = c.IsWritten;
        HasStamp = c.HasStamp;
        PostmarkText = c.PostmarkText ?? "";
        SenderName = c.SenderName ?? "";
        RecipientName = c.RecipientName ?? "";
        MessageTranscription = c.MessageTranscription ?? "";
        Grade = GradeLabel(c.OverallGrade);
        ConditionNotes = c.ConditionNotes ?? "";
        // Formatted with the current culture, which is the first culture ParseDecimal tries, so an
        // unchanged value parses back to the same number.
        PurchasePriceText = c.PurchasePrice?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        PurchaseCurrency = c.PurchaseCurrency ?? "EUR";
        // The stored DateOnly becomes local midnight for the date picker. Save reads d.Date back
        // into a DateOnly.
        PurchaseDate = c.PurchaseDate is { } pd
            ? new DateTimeOffset(pd.ToDateTime(TimeOnly.MinValue)) : null;
        EstimatedValueText = c.EstimatedValue?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? "";
        Seller = c.Seller ?? "";
        Notes = c.Notes ?? "";
        IsFavorite = c.IsFavorite;
        IsForSale = c.IsForSale;
        IsForTrade = c.IsForTrade;
        IsDuplicate = c.IsDuplicate;
        IsUnidentified = c.IsUnidentified;

        // Only user-owned images are shown, and only the first one for each face. With none, the
        // path is null and HasFrontPhoto is false.
        FrontImagePath = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Front)?.LocalPath;
        BackImagePath = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Face == PostcardFace.Back)?.LocalPath;

        foreach (ConditionAssessment a in c.ConditionAssessments)
        {
            // A stored defect with no matching entry in the catalogue list is skipped and will not
            // be written back on save.
            DefectItem? item = Defects.FirstOrDefault(d => d.Key == a.Defect);
            if (item is not null)
            {
                item.IsPresent = true;
                // Stored severities are 1-based and the list index is 0-based, so 1 maps to index
                // 0. Out-of-range values are clamped: severity 4 or more lands on the last index, 2,
                // and 0 or less lands on index 0.
                item.SeverityIndex = Math.Clamp(a.Severity - 1, 0, item.Severities.Length - 1);
            }
        }
    }

    private void SetTypeHeader(PostcardType type)
    {
        // The subtitle joins the non-blank parts with a dash. For example, publisher "Dupont", no
        // place and date "1905" give "Dupont — 1905".
        TypeTitle = string.IsNullOrWhiteSpace(type.Title) ? L.T("CardPostcardDefault") : type.Title;
        TypeSubtitle = string.Join(" — ",
            new[] { type.Publisher?.Name, type.Place?.Name, type.DateDisplay }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    [RelayCommand]
    private async Task PickFront()
    {
        // A null path means the dialog was cancelled, and the current photo and rotation are left
        // as they were.
        string? path = await _dialog.PickImageAsync();
        if (path is null)
        {
            return;
        }

        FrontImagePath = path;
        _frontPicked = true;
        // A new photo starts unrotated, whatever the previous one had been turned to.
        _frontRotation = 0;
    }

    [RelayCommand]
    private async Task PickBack()
    {
        string? path = await _dialog.PickImageAsync();
        if (path is null)
        {
            return;
        }

        BackImagePath = path;
        _backPicked = true;
        _backRotation = 0;
    }

    [RelayCommand]
    private void RotateFront()
    {
        // A photo that was not picked is not stored again on save, so turning it would have no
        // effect.
        if (_frontPicked)
        {
            // Wraps after four turns, for example 3 goes back to 0.
            _frontRotation = (_frontRotation + 1) % 4;
        }
    }

    [RelayCommand]
    private void RotateBack()
    {
        if (_backPicked)
        {
            _backRotation = (_backRotation + 1) % 4;
        }
    }

    [RelayCommand]
    private async Task Save()
    {
        // Done before the card is built, because UpsertCustomTypeIfNeeded sets the _customTypeId
        // the card refers to.
        if (_postcardTypeId is null)
        {
            await UpsertCustomTypeIfNeeded();
        }

        // Blank text fields become null and an empty inventory number falls back to "CP-0001". For
        // the estimate, a stored 20 dated earlier keeps its date if the field still reads 20, a
        // change to 25 is dated today, and a blank field clears both value and date. A card with
        // no catalogue link and no title is forced to unidentified, and the storage location is
        // copied from the loaded card, or left null for a new one.
        CollectionPostcard card = new()
        {
            Id = _postcardId ?? Guid.NewGuid(),
            PostcardTypeId = _postcardTypeId,
            CustomPostcardTypeId = _customTypeId,
            InventoryNumber = string.IsNullOrWhiteSpace(InventoryNumber) ? "CP-0001": InventoryNumber.Trim(),
            IsUsed = IsUsed,
            IsWritten = IsWritten,
            HasStamp = HasStamp,
            PostmarkText = NullIfEmpty(PostmarkText),
            SenderName = NullIfEmpty(SenderName),
            RecipientName = NullIfEmpty(RecipientName),
            MessageTranscription = NullIfEmpty(MessageTranscription),
            OverallGrade = ParseGrade(Grade),
            ConditionNotes = NullIfEmpty(ConditionNotes),
            PurchasePrice = ParseDecimal(PurchasePriceText),
            PurchaseCurrency = NullIfEmpty(PurchaseCurrency),
            PurchaseDate = PurchaseDate is { } d ? DateOnly.FromDateTime(d.Date) : null,
            EstimatedValue = ParseDecimal(EstimatedValueText),
            EstimatedCurrency = NullIfEmpty(PurchaseCurrency),
            // An unchanged estimate keeps the date it was made; a new one is dated today.
            EstimatedAt = ParseDecimal(EstimatedValueText) is not { } estimate ? null
                : (estimate == _stored?.EstimatedValue ? _stored.EstimatedAt : null) ?? DateOnly.FromDateTime(DateTime.Today),
            Seller = NullIfEmpty(Seller),
            Notes = NullIfEmpty(Notes),
            IsFavorite = IsFavorite,
            IsForSale = IsForSale,
            IsForTrade = IsForTrade,
            IsDuplicate = IsDuplicate,
            IsUnidentified = IsUnidentified || (_postcardTypeId is null && string.IsNullOrWhiteSpace(Title)),
            StorageLocationId = _stored?.StorageLocationId,
            StoragePosition = _stored?.StoragePosition
        };
        // A new card gets its images before AddAsync. An existing card is updated first and then
        // has each picked face replaced one at a time.
        bool isNew = _postcardId is null;
        if (isNew)
        {
            await AttachImageIfPicked(card, PostcardFace.Front, FrontImagePath, _frontPicked, _frontRotation);
            await AttachImageIfPicked(card, PostcardFace.Back, BackImagePath, _backPicked, _backRotation);
            Guid id = await _collection.AddAsync(card);
            // Storing the new id lets the defect step below run, and a later Save or Delete in the
            // same view acts on this card.
            _postcardId = id;
        }
        else
        {
            await _collection.UpdateAsync(card);
            // Remplace les photos uniquement si le choix a été effectué pendant cet écran
            if (_frontPicked)
            {
                await ReplacePickedImage(_postcardId!.Value, PostcardFace.Front, FrontImagePath, _frontRotation);
            }

            if (_backPicked)
            {
                await ReplacePickedImage(_postcardId!.Value, PostcardFace.Back, BackImagePath, _backRotation);
            }
        }

        if (_postcardId is { } savedId)
        {
            // Only defects marked present are written, each converted back to a 1-based severity,
            // so index 0 is stored as 1. The whole list is passed in a single call.
            var defects = Defects.Where(d => d.IsPresent)
                .Select(d => new ConditionAssessment { Defect = d.Key, Severity = d.SeverityIndex + 1 })
                .ToList();
            await _collection.SetConditionAssessmentsAsync(savedId, defects);
        }

        _notifications.Notify(isNew ? $"✓ {L.F("EditAdded", card.InventoryNumber)}" : $"✓ {L.F("EditSaved", card.InventoryNumber)}");
        NavigateToCollection();
    }

    /// <summary>Crée/met à jour la fiche « perso » d'une carte hors catalogue en ligne.</summary>
    private async Task UpsertCustomTypeIfNeeded()
    {
        // Any non-blank descriptive field counts as metadata worth keeping.
        bool hasMetadata = !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(PublisherName)
                           || !string.IsNullOrWhiteSpace(PlaceName) || !string.IsNullOrWhiteSpace(SeriesName)
                           || !string.IsNullOrWhiteSpace(SeriesNumber) || !string.IsNullOrWhiteSpace(ThemeName);
        // The record is skipped only when nothing was typed and none exists yet. An existing
        // record is still updated when every field is blank, and its title then falls back to the
        // default label.
        if (!hasMetadata && _customTypeId is null)
        {
            return;
        }

        // Guid.Empty marks a record that does not exist yet. The id returned by
        // UpsertCustomTypeAsync is kept either way.
        CustomPostcardType custom = new()
        {
            Id = _customTypeId ?? Guid.Empty,
            Title = string.IsNullOrWhiteSpace(Title) ? L.T("EditCustomRecordDefault") : Title.Trim(),
            PublisherName = NullIfEmpty(PublisherName),
            PlaceText = NullIfEmpty(PlaceName),
            SeriesName = NullIfEmpty(SeriesName),
            SeriesNumber = NullIfEmpty(SeriesNumber),
            Keywords = NullIfEmpty(ThemeName)
        };
        // Kept for the card that Save builds next, and reused on later saves so the same record is
        // updated.
        _customTypeId = await _collection.UpsertCustomTypeAsync(custom);
    }

    private async Task AttachImageIfPicked(CollectionPostcard card, PostcardFace face, string? path, bool picked, int rotation)
    {
        // Skipped when no photo was picked on this screen or the path is blank, so a new card can
        // be saved without images.
        if (!picked || string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // The picked file and its rotation go to image storage, and the card then references the
        // stored paths and hash it returns.
        Core.Images.StoredImage stored = await _imageStorage.SaveCollectionImageAsync(path, rotation);
        card.Images.Add(BuildImage(face, stored));
    }

    private async Task ReplacePickedImage(Guid cardId, PostcardFace face, string? path, int rotation)
    {
        // A blank path leaves the existing image for this face untouched.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        Core.Images.StoredImage stored = await _imageStorage.SaveCollectionImageAsync(path, rotation);
        await _collection.ReplaceImageAsync(cardId, BuildImage(face, stored));
    }

    /// <summary>
    /// IsUserOwned is set to true because PopulateFromAsync reloads only user-owned images into the
    /// form.
    /// </summary>
    private static PostcardImage BuildImage(PostcardFace face, StoredImage stored) => new()
    {
        Face = face,
        IsUserOwned = true,
        CommercialUseAllowed = true,
        LocalPath = stored.LocalPath,
        ThumbnailPath = stored.ThumbnailPath,
        OriginalPath = stored.OriginalPath,
        Sha256 = stored.Sha256,
        Source = "Photo utilisateur"
    };

    [RelayCommand]
    private void Cancel() => NavigateToCollection();

    [RelayCommand]
    private async Task Delete()
    {
        // With no saved card there is nothing to delete, so the command simply leaves the form.
        if (_postcardId is not { } id)
        {
            NavigateToCollection();
            return;
        }

        // A declined confirmation keeps the user on the form with nothing changed.
        if (!await _dialog.ConfirmAsync(L.T("EditDeleteTitle"), L.T("EditDeleteMessage")))
        {
            return;
        }

        await _collection.DeleteAsync(id);
        _notifications.Notify("✓ " + L.T("CardDeleted"));
        NavigateToCollection();
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        // Works only for a saved card and rereads it from the service, so changes not yet saved do
        // not appear in the PDF.
        if (_postcardId is not { } id)
        {
            return;
        }

        CollectionPostcard? card = await _collection.GetByIdAsync(id);
        if (card is null)
        {
            return;
        }

        // The suggested file name includes the inventory number, for example
        // "PostcardDesk_CP-0042". A null path means the save dialog was cancelled.
        string? path = await _dialog.SaveFileAsync($"PostcardDesk_{card.InventoryNumber}", "pdf", L.T("DlgPdfDocument"));
        if (path is null)
        {
            return;
        }

        await _pdf.GenerateCollectionPostcardAsync(card, path);
        _notifications.Notify("✓ " + L.T("PdfExported"));
    }

    private void NavigateToCollection()
        => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    /// <summary>
    /// Whitespace-only text becomes null, and any other text is stored trimmed.
    /// </summary>
    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Tries up to three cultures in turn and returns null when none parses, so an unreadable
    /// amount is saved as empty. For example, "19.90" typed under a French current culture fails
    /// the first two tries and is read as 19.90 by the invariant culture.
    /// </summary>
    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        string t = text.Trim();
        // Locale courante, puis repli fr-FR, sinon saisie anglophone type "19.90".
        if (decimal.TryParse(t, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture, out decimal v) ||
            decimal.TryParse(t, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), out v) ||
            decimal.TryParse(t, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out v))
        {
            return v;
        }

        return null;
    }

    /// <summary>
    /// An unmatched label yields Unknown. GradeLabel shows Unknown as Good, so opening and saving an
    /// ungraded card without touching the grade stores Good.
    /// </summary>
    private PostcardGrade ParseGrade(string? label)
    {
        // A null or unknown label gives -1 and therefore Unknown. Any other label is looked up at
        // the same position in CatalogTerms.Grades.
        int i = Array.IndexOf(Grades, label);
        return i < 0 ? PostcardGrade.Unknown : CatalogTerms.Grades[i];
    }

    private static string GradeLabel(PostcardGrade g)
        => CatalogTerms.Grade(g == PostcardGrade.Unknown ? PostcardGrade.Good : g);
}
