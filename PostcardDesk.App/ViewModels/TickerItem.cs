using CommunityToolkit.Mvvm.Input;

namespace PostcardDesk.App.ViewModels;

/// <summary>Fait du bandeau d'information : son texte et ce qu'ouvre un clic.</summary>
public sealed class TickerItem(string text, Action open)
{
    public string Text { get; } = text;

    public IRelayCommand OpenCommand { get; } = new RelayCommand(open);
}
