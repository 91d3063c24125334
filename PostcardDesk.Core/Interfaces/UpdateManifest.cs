namespace PostcardDesk.Core.Interfaces;

/// <summary>Published installer of a program version: where to download it and its SHA-256 (hex).</summary>
public sealed record UpdateManifest(string Version, string InstallerUrl, string Sha256);
