using Avalonia.Controls;
using Avalonia.Data.Converters;
using PostcardDesk.App.Converters;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Views;

public partial class CatalogueView : UserControl
{
    public CatalogueView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The page has no markup: BuildLayout builds it in code, and the localisation extension takes
    /// no service provider.
    /// </summary>
    private void InitializeComponent() => BuildLayout(null!);

    private static IValueConverter CreatePathToBitmapConverter() => IconConverters.PathToBitmap;

    private static IValueConverter CreateSegBackgroundConverter() => new SegBgConverter();

    private static IValueConverter CreateSegForegroundConverter() => new SegFgConverter();
}
