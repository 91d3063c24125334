using PostcardDesk.Core.Search;

namespace PostcardDesk.Services.Search;

public partial class PostcardFilterService
{
    /// <summary>True when the filter sets a criterion of the postcard type (query, place, or a type facet).</summary>
    private static bool HasCatalogueCriteria(PostcardFilter f) =>
        !string.IsNullOrWhiteSpace(f.Query)
        || f.CountryId != null || f.RegionId != null || f.DepartmentId != null || f.MunicipalityId != null || f.PlaceId != null
        || f.Era != null || f.YearFrom != null || f.YearTo != null
        || f.PublisherId != null || f.SeriesId != null || f.CreatorId != null || f.ThemeId != null
        || f.PrintTechnique != null || f.ColorMode != null || f.Orientation != null || !string.IsNullOrWhiteSpace(f.FormatName)
        || f.BackType != null || f.ProductionType != null;
}
