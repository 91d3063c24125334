namespace PostcardDesk.App.ViewModels;

/// <summary>Barre de statistique : libellé, valeur affichée et longueur relative (0 à 100).</summary>
public record StatBar(string Label, string ValueText, double Percent);
