namespace PostcardDesk.Core.Dashboard;

// Computes the dashboard ticker strip: catalogue size, collection theme coverage
// and a notable postcard among the collector's owned ones.
public interface ITickerInsightsService
{
    /// <summary>
    /// Builds every ticker fact in one call so the strip renders from a single snapshot.
    /// </summary>
    Task<TickerInsights> GetAsync(CancellationToken ct = default);
}
