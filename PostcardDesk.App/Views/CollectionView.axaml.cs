using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView()
    {
        // The shared converters go in first: the markup's StaticResource lookups read them.
        AddLayoutResources();
        // Loads the markup; item buttons bind commands through this control's CollectionViewModel
        // DataContext.
        InitializeComponent();
    }
}
