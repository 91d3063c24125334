/*
 * Read and edit contract for catalogue entries of type PostcardType. CountAsync and GetPageAsync
 * take the same optional CatalogueFilter, so a pager can size itself and fetch skip/take slices
 * that agree with each other. The name lists, themes, filter options and search suggestions feed
 * pickers and autocomplete. Edits go through GetByIdAsync, UpdateTypeAsync, SetTypeImageAsync
 * (keyed by type id and PostcardFace) and DeleteTypeAsync, and each call accepts a
 * CancellationToken.
 */
using PostcardDesk.Core.Entities;
using PostcardDesk.Core.Search;

namespace PostcardDesk.Core.Catalogue;

public interface ICatalogueService
{
    Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<PostcardType>> GetPageAsync(int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetPublishersAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetPlaceNamesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetSeriesNamesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetThemeNamesAsync(CancellationToken ct = default);
    // Actual theme entities (this just lists them).
    Task<IReadOnlyList<Theme>> GetThemesAsync(CancellationToken ct = default);
    Task<FilterOptions> GetFilterOptionsAsync(CancellationToken ct = default);
    // Values for search autocomplete.
    Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default);
    Task<PostcardType> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task UpdateTypeAsync(PostcardType type, CancellationToken ct = default);
    Task SetTypeImageAsync(Guid typeId, PostcardFace face, PostcardImage image, CancellationToken ct = default);
    // Editor action: remove a catalogue entry and everything hanging off it (specifics,
    // images, links, localizations, files).
    Task DeleteTypeAsync(Guid id, CancellationToken ct = default);
}
