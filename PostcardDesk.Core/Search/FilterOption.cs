using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Search;

/// <summary>Portable option for the simple search filters (themes / editors).</summary>
public sealed record FilterOption(Guid Id, string Label);
