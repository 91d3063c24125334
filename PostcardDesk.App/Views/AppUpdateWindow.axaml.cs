using Avalonia.Controls;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Views;

public partial class AppUpdateWindow : Window
{
    public AppUpdateWindow()
    {
        InitializeComponent();
        // "Later" closes the window; AppUpdatePrompt disposes the view model, which cancels a
        // download still running.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is AppUpdateViewModel vm) vm.CloseRequested += Close;
        };
    }
}
