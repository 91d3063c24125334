/*
 * Code-behind that forwards clicks on recent-acquisition items to the dashboard view model's open
 * command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core.Dashboard;

namespace PostcardDesk.App.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }

    private void OnRecentClicked(object sender, RoutedEventArgs e)
    {
        // Ignored unless the clicked control carries a RecentAcquisition and this view holds a
        // DashboardViewModel.
        if (sender is Control { DataContext: RecentAcquisition item } &&
            DataContext is DashboardViewModel vm)
        {
            vm.OpenRecentCommand.Execute(item);
        }
    }
}
