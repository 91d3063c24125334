namespace PostcardDesk.App.ViewModels;

/// <summary>Page de repli pour une clé de menu sans écran.</summary>
public sealed class PlaceholderViewModel(string key) : ViewModelBase
{
    public string Key { get; } = key;
}
