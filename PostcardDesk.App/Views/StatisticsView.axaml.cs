using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class StatisticsView : UserControl
{
    public StatisticsView()
    {
        // Loads the XAML; its compiled bindings expect a StatisticsViewModel DataContext.
        InitializeComponent();
    }
}
