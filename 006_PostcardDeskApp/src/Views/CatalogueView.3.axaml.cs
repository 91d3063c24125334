using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace PostcardDesk.App.Views;

public partial class CatalogueView : UserControl
{
    /// <summary>
    /// Shared static template; each invocation builds a fresh WrapPanel, so tag chips flow onto
    /// further lines instead of one row.
    /// </summary>
    private static readonly FuncTemplate<Panel?> TagPanelTemplate = new(() => new WrapPanel());

    /// <summary>
    /// Empty Binding shows each tag object itself as text.
    /// </summary>
    private static readonly FuncDataTemplate<object> TagTemplate = new((_, _) =>
        new Border
        {
            Classes = { "tag" },
            Margin = new Thickness(0, 0, 7, 7),
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding()
            }
        });
}
