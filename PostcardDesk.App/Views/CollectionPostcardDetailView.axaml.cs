using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class CollectionPostcardDetailView : UserControl
{
    public CollectionPostcardDetailView()
    {
        // Loads the XAML; its compiled bindings expect a CollectionPostcardDetailViewModel DataContext.
        InitializeComponent();
    }
}
