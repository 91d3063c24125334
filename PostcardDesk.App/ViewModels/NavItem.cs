using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using PostcardDesk.App.Services;

namespace PostcardDesk.App.ViewModels;

/// <summary>Entrée du menu latéral : clé de page, libellé traduit et icône (clé de ressource).</summary>
public sealed class NavItem(string key, string labelKey, string iconKey) : ObservableObject
{
    public string Key { get; } = key;

    public string Label => L.T(labelKey);

    /// <summary>The icon geometry from the application resources, null when the key is missing.</summary>
    public object? Icon => Application.Current?.FindResource(iconKey);

    /// <summary>Re-reads the label after a language switch.</summary>
    public void RaiseLabelChanged() => OnPropertyChanged(nameof(Label));
}
