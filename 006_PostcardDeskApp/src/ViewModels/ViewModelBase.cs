using CommunityToolkit.Mvvm.ComponentModel;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Common base that NavigationService accepts for any screen.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
