namespace PostcardDesk.Core.Dashboard;

// Featured is a standout owned postcard for the ticker carousel. Oldest + DominantEra
// are postcard-anchored facts (a card first, then the collection-wide era).
public record TickerInsights(
    int CatalogueTypes,
    int OwnedTypes,
    int OwnedCards,
    IReadOnlyList<ThemeProgress> Themes,
    TickerPostcard Featured,
    OldestPostcardFact Oldest,
    EraFact DominantEra);
