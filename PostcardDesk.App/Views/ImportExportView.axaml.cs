using Avalonia.Controls;

namespace PostcardDesk.App.Views;

public partial class ImportExportView : UserControl
{
    public ImportExportView()
    {
        // Loads the XAML; its compiled bindings expect a ImportExportViewModel DataContext.
        InitializeComponent();
    }
}
