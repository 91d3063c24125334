/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class PostcardTypeDetailView : UserControl
{
    public PostcardTypeDetailView()
    {
        InitializeComponent();
    }
}
