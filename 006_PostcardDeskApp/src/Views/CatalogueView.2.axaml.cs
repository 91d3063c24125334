using Avalonia.Controls;
using PostcardDesk.App.Converters;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Infrastructure.Catalogue;

namespace PostcardDesk.App.Views;

public partial class CatalogueView : UserControl
{
    public CatalogueView()
    {
        // Registered before InitializeComponent so the XAML's resource lookups by these keys
        // resolve while the markup loads.
        Resources["PathToBitmapConverter"] = new PathToBitmapConverter();
        Resources["SegBgConverter"] = new SegBgConverter();
        Resources["SegFgConverter"] = new SegFgConverter();
        InitializeComponent();
    }
}
