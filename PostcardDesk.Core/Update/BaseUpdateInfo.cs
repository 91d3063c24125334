namespace PostcardDesk.Core.Update;

/// <summary>
/// Published update artifact: version, where to retrieve it, checksum and size.
/// </summary>
public record BaseUpdateInfo(string Version, string Url, string? Checksum, long SizeBytes);
