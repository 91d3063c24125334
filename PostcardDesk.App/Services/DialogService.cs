/*
 * Wraps Avalonia's storage provider for open and save pickers, and builds a yes/cancel
 * confirmation window, all parented to the window given to SetOwner. SetOwner must be called
 * first: until then the pickers return null and ConfirmAsync returns false without showing
 * anything. Pickers return a local file path, or null when the user cancels or the chosen item has
 * no local path.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace PostcardDesk.App.Services;

/// <summary>Boîtes de dialogue : sélecteur de fichier natif (Avalonia StorageProvider) + confirmation simple.</summary>
public class DialogService
{
    /// <summary>
    /// Parent of every dialog; null until SetOwner is called.
    /// </summary>
    private Window? _owner;

    public void SetOwner(Window owner) => _owner = owner;

    public async Task<string?> PickImageAsync()
    {
        if (_owner is null) return null;
        var provider = _owner.StorageProvider;
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("DlgPickPhoto"),
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType(L.T("DlgImages")) { Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.webp" } } }
        });
        // Only one file can be chosen, so only the first entry is read.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>Sélecteur de fichier quelconque (ex. ZIP de la librairie patrimoniale).</summary>
    public async Task<string?> PickFileAsync(string title, string filterName, params string[] patterns)
    {
        // Patterns go to the filter unchanged, e.g. PickFileAsync(title, "ZIP", "*.zip").
        if (_owner is null) return null;
        var provider = _owner.StorageProvider;
        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType(filterName) { Patterns = patterns } }
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>Boîte d'enregistrement (ex. exporter un site à emporter).</summary>
    public async Task<string?> SaveFileAsync(string suggestedName, string extension, string filterName)
    {
        if (_owner is null) return null;
        var provider = _owner.StorageProvider;
        // The extension is given without a dot: "zip" becomes the filter pattern "*.zip" and the
        // default extension.
        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L.T("CommonSave"),
            SuggestedFileName = suggestedName,
            DefaultExtension = extension,
            FileTypeChoices = new[] { new FilePickerFileType(filterName) { Patterns = new[] { "*." + extension } } }
        });
        // A null file means the user cancelled the save box.
        return file?.TryGetLocalPath();
    }

    public async Task<bool> ConfirmAsync(string title, string message)
    {
        if (_owner is null) return false;
        // Starts false so closing the window from its title bar counts as a cancel.
        var result = false;
        var dialog = new Window
        {
            Title = title,
            Width = 420,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Background = new SolidColorBrush(Color.Parse("#F6F7F9"))
        };
        var yes = new Button { Content = L.T("DlgConfirm"), Classes = { "accent" } };
        var no = new Button { Content = L.T("CommonCancel"), Classes = { "ghost" } };
        // Each handler sets result before closing; the value is read only after ShowDialog
        // completes.
        yes.Click += (_, _) => { result = true; dialog.Close(); };
        no.Click += (_, _) => { result = false; dialog.Close(); };
        dialog.Content = new StackPanel
        {
            Margin = new Avalonia.Thickness(24),
            Spacing = 18,
            Children =
            {
                new TextBlock { Text = title, FontSize = 17, FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = new SolidColorBrush(Color.Parse("#1B2A4A")) },
                new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Foreground = new SolidColorBrush(Color.Parse("#6B7688")) },
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 10, Children = { no, yes } }
            }
        };
        // Waits here until the dialog is closed by either button or by the window itself.
        await dialog.ShowDialog(_owner);
        return result;
    }

}
