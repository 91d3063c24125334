using System;
using PostcardDesk.App.ViewModels;

namespace PostcardDesk.App.Services;

/// <summary>Navigation : le service annonce l'écran demandé, MainWindow l'affiche.</summary>
public class NavigationService
{
    public event Action<ViewModelBase>? Navigated;

    /// <summary>
    /// With no subscriber, the request is dropped.
    /// </summary>
    public void Navigate(ViewModelBase viewModel) => Navigated?.Invoke(viewModel);
}
