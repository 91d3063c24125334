namespace PostcardDesk.App.ViewModels;

/// <summary>Nombre de cartes de la collection pour une époque (barre latérale).</summary>
public record EraCount(string Label, int Count);
