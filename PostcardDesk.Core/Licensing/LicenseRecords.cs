namespace PostcardDesk.Core.Licensing;

/// <summary>Outcome of a licence action, with a message for the user.</summary>
public sealed record LicenseResult(bool Success, string Message);

/// <summary>The licence kept on this device: the server's signed token and when it was last validated.</summary>
public sealed record StoredLicense(string? RawToken, DateTime? LastValidationAt = null);

/// <summary>The claims of a licence token.</summary>
public sealed record LicenseToken(
    string Email,
    string LicenseType,
    LicenseMode Mode,
    string DeviceFingerprint,
    int MaxDevices,
    DateTime IssuedAt,
    DateTime? ExpiresAt);

/// <summary>The licence server's answer to an activation: the signed token, or the reason it refused.</summary>
public sealed record ServerActivation(bool Success, string? RawToken, string? Error);

/// <summary>The licence server's answer to a validation: a renewed token and the active devices, or the reason it refused.</summary>
public sealed record ServerValidation(bool Valid, string? RawToken, int ActiveDevices, string? Error);
