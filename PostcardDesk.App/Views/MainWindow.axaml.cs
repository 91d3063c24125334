using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the XAML; its compiled bindings expect a MainWindowViewModel DataContext. The
        // start-up gives this window to DialogService.SetOwner.
        InitializeComponent();
    }
}
