namespace PostcardDesk.Core.Licensing;

// Talks to the license server over the network. The engine decides grace.
public interface ILicenseServerClient
{
    Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default);
    /// <summary>
    /// Takes the stored raw token, not a parsed one.
    /// </summary>
    Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default);
    Task DeactivateAsync(string rawToken, CancellationToken ct = default);
    // Register a free trial for the given email.
    Task RequestTrialAsync(string email, CancellationToken ct = default);
}
