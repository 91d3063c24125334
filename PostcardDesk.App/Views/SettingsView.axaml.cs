using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        // Loads the XAML; its compiled bindings expect a SettingsViewModel DataContext.
        InitializeComponent();
    }
}
