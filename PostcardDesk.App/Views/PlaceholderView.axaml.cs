using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        // Loads the XAML; its compiled bindings expect a PlaceholderViewModel DataContext.
        InitializeComponent();
    }
}
