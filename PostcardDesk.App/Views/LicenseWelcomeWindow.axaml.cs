using Avalonia.Controls;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Views;

public partial class LicenseWelcomeWindow : Window
{
    public LicenseWelcomeWindow()
    {
        InitializeComponent();
        // The window closes itself once unlocked or when Quit is clicked; LicenseGate reads the
        // licence state again after it closes.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is LicenseWelcomeViewModel vm)
            {
                vm.Unlocked += Close;
                vm.CloseRequested += Close;
            }
        };
    }
}
