using Avalonia.Controls;
using Avalonia.Controls.Templates;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App;

/// <summary>
/// Finds a page's view by name (…ViewModels.XxxViewModel shows …Views.XxxView); a page without
/// a view shows its name.
/// </summary>
public sealed class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        var name = param!.GetType().FullName!.Replace("ViewModel", "View");
        return Type.GetType(name) is { } type
            ? (Control)Activator.CreateInstance(type)!
            : new TextBlock { Text = param.GetType().Name, Margin = new Avalonia.Thickness(24) };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
