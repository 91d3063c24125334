using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class IdentifyView : UserControl
{
    public IdentifyView()
    {
        // Loads the XAML; its compiled bindings expect a IdentifyViewModel DataContext.
        InitializeComponent();
    }
}
