namespace PostcardDesk.Core.Dashboard;

public interface IDashboardService
{
    /// <summary>
    /// Aggregate counts for the dashboard; computed on each call.
    /// </summary>
    Task<DashboardStats> GetStatsAsync(CancellationToken ct = default);

    // Featured postcard only — the ticker carousel owns rotation + lightbox now.
    Task<FeaturedPostcard> GetFeaturedAsync(Guid postcardTypeId, CancellationToken ct = default);
}
