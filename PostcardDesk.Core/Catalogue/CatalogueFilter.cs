/*
 * Optional catalogue criteria; every field defaults to null, so new CatalogueFilter() sets none.
 */
namespace PostcardDesk.Core.Catalogue;

public record CatalogueFilter(
    PostcardEra? Era = null,
    PostcardProductionType? ProductionType = null,
    string? Publisher = null,
    Guid? ThemeId = null,
    Guid? PlaceId = null);
