using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class CollectionPostcardEditView : UserControl
{
    /// <summary>
    /// Loads the markup; its compiled bindings expect a CollectionPostcardEditViewModel DataContext.
    /// </summary>
    public CollectionPostcardEditView() => InitializeComponent();
}
