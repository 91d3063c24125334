using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class WishlistView : UserControl
{
    public WishlistView()
    {
        // Loads the XAML; its compiled bindings expect a WishlistViewModel DataContext.
        InitializeComponent();
    }
}
