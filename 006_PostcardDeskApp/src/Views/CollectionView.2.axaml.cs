using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView()
    {
        // Loads the markup; item buttons bind commands through this control's CollectionViewModel
        // DataContext.
        InitializeComponent();
    }
}
