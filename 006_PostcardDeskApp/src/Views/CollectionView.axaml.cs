using Avalonia.Controls;
using Avalonia.Input;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView()
    {
        // Loads the markup; without it the view shows nothing.
        InitializeComponent();
    }
}
