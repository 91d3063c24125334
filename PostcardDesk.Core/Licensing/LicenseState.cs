namespace PostcardDesk.Core.Licensing;

/// <summary>What the licence engine derived from the stored token, as the windows show it.</summary>
public sealed record LicenseState
{
    public LicenseMode Mode { get; init; } = LicenseMode.Locked;
    public string? LicenseType { get; init; }
    public string? Email { get; init; }
    public int ActiveDevices { get; init; }
    public int MaxDevices { get; init; }
    public DateTime? LastValidationAt { get; init; }
    public DateTime? TrialEndsAt { get; init; }
    public bool TrialExpired { get; init; }
    /// <summary>Text to show above the licence forms (a problem with the stored licence), or null.</summary>
    public string? Notice { get; init; }

    public bool IsUnlocked => Mode != LicenseMode.Locked;

    /// <summary>Whole days left in the trial, or null outside a trial.</summary>
    public int? TrialDaysLeft(DateTime now) =>
        Mode == LicenseMode.Trial && TrialEndsAt is { } end ? Math.Max(0, (int)Math.Ceiling((end - now).TotalDays)) : null;
}
