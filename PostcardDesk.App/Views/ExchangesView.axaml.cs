using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class ExchangesView : UserControl
{
    public ExchangesView()
    {
        // Loads the XAML; its compiled bindings expect a ExchangesViewModel DataContext.
        InitializeComponent();
    }
}
