/*
 * Avalonia user control whose constructor loads its companion XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PostcardDesk.App.Views;

public partial class PostcardTypeEditView : UserControl
{
    public PostcardTypeEditView()
    {
        InitializeComponent();
    }
}
