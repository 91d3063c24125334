using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Settings;

namespace PostcardDesk.App.Services;

/// <summary>
/// Bandeau d'information : sa visibilité (persistée dans les réglages) et ses faits, calculés à
/// la demande depuis le catalogue, la collection et la dernière sauvegarde.
/// </summary>
public sealed class TickerService
{
    private readonly ISettingsStore _store;
    private readonly IServiceProvider _sp;

    public TickerService(ISettingsStore store, IServiceProvider sp)
    {
        _store = store;
        _sp = sp;
    }

    public event Action? VisibilityChanged;

    public bool Visible
    {
        get => !_store.Load().TickerHidden;
        set
        {
            if (value == Visible) return;
            var s = _store.Load();
            s.TickerHidden = !value;
            _store.Save(s);
            VisibilityChanged?.Invoke();
        }
    }

    public async Task<IReadOnlyList<TickerItem>> BuildAsync(ITickerActions actions, CancellationToken ct)
    {
        // Resolved per build: the insights read through their own database contexts.
        var facts = await _sp.GetRequiredService<ITickerInsightsService>().GetAsync(ct);
        var lastBackup = _sp.GetRequiredService<IBackupService>().LastBackupAt();
        var items = new List<TickerItem>
        {
            new(L.F("TickerCatalogue", facts.CatalogueTypes), () => actions.OpenCatalogue(null)),
            new(L.F("TickerCollection", facts.OwnedCards, facts.OwnedTypes), actions.OpenCollection),
        };
        if (facts.Themes.FirstOrDefault() is { } theme)
            items.Add(new(L.F("TickerTheme", CatalogTerms.Theme(theme.Name, theme.NameEn), theme.OwnedTypes, theme.CatalogueTypes),
                () => actions.OpenCatalogue(theme.ThemeId)));
        if (facts.Featured is { } featured)
            items.Add(new(L.F("TickerFeatured", featured.Title), () => actions.OpenPostcardType(featured.Id)));
        if (facts.Oldest is { } oldest)
            items.Add(new(L.F("TickerOldest", oldest.Title, oldest.Year), () => actions.OpenPostcardType(oldest.Id)));
        if (facts.DominantEra is { } era)
            items.Add(new(L.F("TickerEra", CatalogTerms.Era(era.Era), era.Percent), () => actions.OpenCatalogue(null)));
        items.Add(new(lastBackup is { } at
            ? L.F("TickerBackupDays", (int)(DateTime.Now - at).TotalDays)
            : L.T("TickerBackupNever"), actions.BackupNow));
        return items;
    }
}
