using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Search;

/// <summary>Location portable in the search filter (country → region → city).</summary>
public sealed record PlaceOption(Guid Id, string Label, PlaceType Type, Guid? ParentId);
