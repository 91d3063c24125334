using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core.Interfaces;

/// <summary>Verdict d’une vérification de mise à jour.</summary>
public sealed record UpdateCheckResult(
    bool IsUpdateAvailable,
    string CurrentVersion,
    UpdateManifest? Manifest,
    string? Error = null);
