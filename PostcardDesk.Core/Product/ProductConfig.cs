namespace PostcardDesk.Core.Product;

/// <summary>The product's constant data: purchase and licence server addresses, trial, price, devices.</summary>
public sealed record ProductConfig(
    string? PurchaseUrl,
    int TrialDays,
    decimal Price,
    int MaxDevices,
    string? LicenseServerUrl,
    byte[] LicensePublicKey);
