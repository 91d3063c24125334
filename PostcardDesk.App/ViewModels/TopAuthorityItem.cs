namespace PostcardDesk.App.ViewModels;

/// <summary>Éditeur du classement du tableau de bord : nom, nombre et longueur relative (0 à 100).</summary>
public record TopAuthorityItem(string Label, int Count, double Percent);
