namespace PostcardDesk.Core.Recognition;

/// <summary>A catalogue type ranked by closeness to the query photo (higher score is closer).</summary>
public record PostcardMatch(Guid PostcardTypeId, double Score);

/// <summary>Pairs a postcard type with the image files of its obverse and of its reverse.</summary>
public record PostcardSidedEntry(Guid PostcardTypeId, IReadOnlyList<string> ObversePaths, IReadOnlyList<string> ReversePaths);
