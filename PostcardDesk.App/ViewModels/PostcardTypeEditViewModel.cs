/*
 * Edits one existing postcard type. The constructor starts a background load that copies the
 * record from the catalogue into text properties for the form, turning nulls into empty strings
 * and years into text. Save writes those properties back onto the same loaded entity, turns blank
 * text into null, and updates the record. It then stores any newly picked images, shows a
 * notification and opens the detail screen. Era and back type are held as display labels and
 * converted to and from enum values by their position in matching arrays.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.Core;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Images;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Édition d'un type de document existant (identifié par son <see cref="Guid"/>).
/// Affiche un formulaire complet (titre, dates, description FR/EN...). À l'enregistrement,
/// met à jour le <see cref="PostcardType"/> et appelle <see cref="ICatalogueService.UpdateTypeAsync"/>.
/// </summary>
public partial class PostcardTypeEditViewModel : ViewModelBase
{
    /// <summary>
    /// Key used for loading, saving, attaching images and opening the detail screen afterwards.
    /// </summary>
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;

    private static CultureInfo UiCulture => Localizer.Current.Culture;

    /// <summary>
    /// Each label matches EraValues at the same index, and index 0 is Unknown under the
    /// "TermUnknown" label, so the selected text can be converted back by position.
    /// </summary>
    public string[] Eras { get; } = EraValues.Select(e => e == PostcardEra.Unknown ? L.T("TermUnknown") : CatalogTerms.Era(e)).ToArray();
    /// <summary>
    /// Each label matches BackValues at the same index, with Unknown at index 0.
    /// </summary>
    public string[] BackTypes { get; } = BackValues.Select(CatalogTerms.BackType).ToArray();

    [ObservableProperty]
    private string _typeTitle = string.Empty;

    [ObservableProperty]
    private string _typeSubtitle = string.Empty;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _printedCaption = string.Empty;

    [ObservableProperty]
    private string _publisherReference = string.Empty;

    [ObservableProperty]
    private string _seriesNumber = string.Empty;

    [ObservableProperty]
    private string _dateDisplay = string.Empty;

    [ObservableProperty]
    private string _yearFromText = string.Empty;

    [ObservableProperty]
    private string _yearToText = string.Empty;

    [ObservableProperty]
    private string _era = L.T("TermUnknown");

    [ObservableProperty]
    private string _formatName = string.Empty;

    [ObservableProperty]
    private string _backTypeLabel = L.T("TermUnknown");

    [ObservableProperty]
    private string _frontDescription = string.Empty;

    [ObservableProperty]
    private string _backDescription = string.Empty;

    [ObservableProperty]
    private string _descriptionFr = string.Empty;

    [ObservableProperty]
    private string _descriptionEn = string.Empty;

    [ObservableProperty]
    private string _keywords = string.Empty;

    [ObservableProperty]
    private string _notes = string.Empty;

    /// <summary>
    /// FrontImagePath and BackImagePath hold whatever the form shows: a stored path after loading,
    /// or a source file after picking.
    /// </summary>
    [ObservableProperty] private string? _frontImagePath;
    [ObservableProperty] private string? _backImagePath;
    /// <summary>
    /// Set only by the pick commands, so images that came from the record are not copied and
    /// attached again on save.
    /// </summary>
    private bool _frontPicked;
    private bool _backPicked;

    /// <summary>
    /// The entity returned by GetByIdAsync. Save changes this same instance and passes it to
    /// UpdateTypeAsync.
    /// </summary>
    private PostcardType? _loaded;

    /// <summary>
    /// Unknown is placed first so that the Math.Max(0, IndexOf(...)) fallbacks land on it. For
    /// example, a value missing from the list gives -1, which becomes 0, which is Unknown.
    /// </summary>
    private static readonly PostcardEra[] EraValues = new[] { PostcardEra.Unknown }.Concat(CatalogTerms.Eras).ToArray();
    private static readonly PostcardBackType[] BackValues = new[] { PostcardBackType.Unknown }.Concat(CatalogTerms.BackTypes).ToArray();

    public PostcardTypeEditViewModel(
        Guid id,
        ICatalogueService catalogue,
        IImageStorage imageStorage,
        DialogService dialog,
        NavigationService navigation,
        NotificationService notifications,
        IServiceProvider sp)
    {
        _id = id;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // The load is fire-and-forget, so fields keep their defaults until it finishes; a failure
        // is shown as a toast.
        Observe(LoadAsync(), _notifications);
    }

    /// <summary>
    /// Fabrique : le constructeur attend un <see cref="Guid"/>
    /// (ce que le résolveur DI ne peut pas fournir seul), il faut passer l'id
    /// explicitement.
    /// </summary>
    public static PostcardTypeEditViewModel Create(IServiceProvider sp, Guid id)
        => new(id,
            sp.GetRequiredService<ICatalogueService>(),
            sp.GetRequiredService<IImageStorage>(),
            sp.GetRequiredService<DialogService>(),
            sp.GetRequiredService<NavigationService>(),
            sp.GetRequiredService<NotificationService>(),
            sp);

    private async Task LoadAsync()
    {
        var type = await _catalogue.GetByIdAsync(_id);
        if (type is null)
        {
            // If no record is found, _loaded stays null and Save does nothing.
            return;
        }

        _loaded = type;
        TypeTitle = string.IsNullOrWhiteSpace(type.Title) ? L.T("TypeEditReferenceDefault") : type.Title;
        // Joins only the names that are not blank. A record with just a place "Lyon" shows "Lyon",
        // and a record with neither name shows an empty subtitle.
        TypeSubtitle = string.Join(" — ", new[] { type.Publisher?.Name, type.Place?.Name }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        // If no image is marked Front, the first image of any face is shown instead, so a record
        // with only a back image shows it in both slots.
        FrontImagePath = (type.Images.FirstOrDefault(i => i.Face == PostcardFace.Front) ?? type.Images.FirstOrDefault())?.LocalPath;
        BackImagePath = type.Images.FirstOrDefault(i => i.Face == PostcardFace.Back)?.LocalPath;
        Title = type.Title;
        PrintedCaption = type.PrintedCaption ?? string.Empty;
        PublisherReference = type.PublisherReference ?? string.Empty;
        SeriesNumber = type.SeriesNumber ?? string.Empty;
        DateDisplay = type.DateDisplay ?? string.Empty;
        // Formatted with the UI culture, which ParseYear also uses, so an unchanged year reads
        // back to the same number.
        YearFromText = type.EstimatedYearFrom?.ToString(UiCulture) ?? string.Empty;
        YearToText = type.EstimatedYearTo?.ToString(UiCulture) ?? string.Empty;
        FormatName = type.FormatName ?? string.Empty;
        FrontDescription = type.FrontDescription ?? string.Empty;
        BackDescription = type.BackDescription ?? string.Empty;
        // When DescriptionFr is null, the older Description field fills the box. Save writes only
        // DescriptionFr, so Description itself is left as it was.
        DescriptionFr = type.DescriptionFr ?? type.Description ?? string.Empty;
        DescriptionEn = type.DescriptionEn ?? string.Empty;
        Keywords = type.Keywords ?? string.Empty;
        Notes = type.Notes ?? string.Empty;
        // A stored era that is not in EraValues is shown as the Unknown label.
        Era = Eras[Math.Max(0, Array.IndexOf(EraValues, type.Era))];
        BackTypeLabel = BackTypes[Math.Max(0, Array.IndexOf(BackValues, type.BackType))];
    }

    [RelayCommand]
    private async Task Save()
    {
        // Nothing is saved before the record has loaded, or when it could not be: the blank form
        // would overwrite it. Id is set again so that the record is always saved under the id
        // this screen was opened with.
        if (_loaded is not { } type) return;
        type.Id = _id;
        // The title is trimmed but never set to null, so a blank title is saved as an empty
        // string.
        type.Title = Title.Trim();
        type.PrintedCaption = NullIfEmpty(PrintedCaption);
        type.PublisherReference = NullIfEmpty(PublisherReference);
        type.SeriesNumber = NullIfEmpty(SeriesNumber);
        type.DateDisplay = NullIfEmpty(DateDisplay);
        // Text that does not parse, such as "vers 1905", becomes null and clears the year. The two
        // years are not checked against each other.
        type.EstimatedYearFrom = ParseYear(YearFromText);
        type.EstimatedYearTo = ParseYear(YearToText);
        type.FormatName = NullIfEmpty(FormatName);
        type.FrontDescription = NullIfEmpty(FrontDescription);
        type.BackDescription = NullIfEmpty(BackDescription);
        type.DescriptionFr = NullIfEmpty(DescriptionFr);
        type.DescriptionEn = NullIfEmpty(DescriptionEn);
        type.Keywords = NullIfEmpty(Keywords);
        type.Notes = NullIfEmpty(Notes);
        // The label is converted back by its position. IndexOf returns the first match, and any
        // label not in the list gives Unknown.
        type.Era = EraValues[Math.Max(0, Array.IndexOf(Eras, Era))];
        type.BackType = BackValues[Math.Max(0, Array.IndexOf(BackTypes, BackTypeLabel))];

        // The fields are saved before the images. If an image step throws, the field changes stay
        // saved, but no notification is shown and the screen does not navigate away.
        await _catalogue.UpdateTypeAsync(type);

        if (_frontPicked && !string.IsNullOrWhiteSpace(FrontImagePath))
        {
            await SaveImageAsync(PostcardFace.Front, FrontImagePath);
        }

        if (_backPicked && !string.IsNullOrWhiteSpace(BackImagePath))
        {
            await SaveImageAsync(PostcardFace.Back, BackImagePath);
        }

        _notifications.Notify("✓ " + L.T("TypeEditSaved"));
        NavigateToDetail();
    }

    /// <summary>
    /// Copies the picked file through image storage, then attaches it to the type using the stored
    /// path and hash rather than the source path. The provenance values are fixed for images added
    /// by the user.
    /// </summary>
    private async Task SaveImageAsync(PostcardFace face, string sourcePath)
    {
        var stored = await _imageStorage.SaveCollectionImageAsync(sourcePath);
        await _catalogue.SetTypeImageAsync(_id, face, new PostcardImage
        {
            Face = face,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            IsUserOwned = true,
            Source = "Utilisateur",
            LicenseName = "—",
        });
    }

    [RelayCommand]
    private async Task PickFront()
    {
        var path = await _dialog.PickImageAsync();
        // A null path means the dialog was dismissed. The previous path and picked flag stay as
        // they were.
        if (path is null)
        {
            return;
        }
        FrontImagePath = path;
        _frontPicked = true;
    }

    [RelayCommand]
    private async Task PickBack()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null)
        {
            return;
        }
        BackImagePath = path;
        _backPicked = true;
    }

    [RelayCommand]
    private void Cancel()
    {
        NavigateToDetail();
    }

    /// <summary>
    /// Revient au détail du document plutôt qu'à la liste :
    /// c'est le chemin le plus intuitif pour tester l'édition juste après.
    /// </summary>
    private void NavigateToDetail()
    {
        // A new detail view model is created, with _id passed explicitly and the other constructor
        // arguments resolved from _sp.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<PostcardTypeDetailViewModel>(_sp, _id));
    }

    /// <summary>
    /// For example, "  abc " becomes "abc" and "   " becomes null.
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// NumberStyles.Integer allows surrounding spaces and a leading sign, so "-50" gives -50, while
    /// "1 905" fails and gives null.
    /// </summary>
    private static int? ParseYear(string? text)
        => int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, UiCulture, out var y) ? y : null;
}
