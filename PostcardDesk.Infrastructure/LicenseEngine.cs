using DeskSuite.Localization;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// État de la licence (verrouillé, essai, complète) tiré du jeton enregistré ; seul un jeton dont la
/// signature se vérifie compte. Les demandes passent par le serveur de licences.
/// </summary>
public class LicenseEngine : ILicenseEngine
{
    private readonly ILicenseStore _store;
    private readonly ILicenseTokenVerifier _verifier;
    private readonly ILicenseServerClient _server;
    private readonly IDeviceFingerprintService _fingerprint;
    private readonly IProductConfigProvider _product;
    private int _activeDevices;

    public LicenseEngine(ILicenseStore store, ILicenseTokenVerifier verifier, ILicenseServerClient server,
        IDeviceFingerprintService fingerprint, IProductConfigProvider product)
    {
        _store = store;
        _verifier = verifier;
        _server = server;
        _fingerprint = fingerprint;
        _product = product;
    }

    public LicenseMode Mode => State.Mode;
    public LicenseState State { get; private set; } = new();

    public event EventHandler? StateChanged;

    public Task InitializeAsync(CancellationToken ct = default)
    {
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the stored token again; StateChanged fires only when the derived state differs.
    /// </summary>
    public void Refresh()
    {
        var state = Derive();
        if (state == State)
        {
            return;
        }

        State = state;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private LicenseState Derive()
    {
        var stored = _store.Load();
        if (string.IsNullOrWhiteSpace(stored?.RawToken))
        {
            return new LicenseState();
        }

        LicenseToken token;
        try
        {
            token = _verifier.Verify(stored.RawToken);
        }
        catch (Exception)
        {
            // Locked; the unchecked claims only name the licence, so it can be validated again.
            LicenseToken? claims = null;
            try { claims = _verifier.Peek(stored.RawToken); } catch (Exception) { }
            return new LicenseState
            {
                LicenseType = claims?.LicenseType,
                Email = claims?.Email,
                LastValidationAt = stored.LastValidationAt,
                Notice = T("LicenseInvalid"),
            };
        }

        // A trial token without an expiry date ends the product's trial days after it was issued.
        var ends = token.Mode == LicenseMode.Trial ? token.ExpiresAt ?? token.IssuedAt.AddDays(_product.Get().TrialDays) : token.ExpiresAt;
        var expired = ends <= DateTime.UtcNow;
        var otherDevice = token.DeviceFingerprint != _fingerprint.Fingerprint();
        return new LicenseState
        {
            Mode = expired || otherDevice ? LicenseMode.Locked : token.Mode,
            LicenseType = token.LicenseType,
            Email = token.Email,
            ActiveDevices = _activeDevices,
            MaxDevices = token.MaxDevices,
            LastValidationAt = stored.LastValidationAt,
            TrialEndsAt = token.Mode == LicenseMode.Trial ? ends : null,
            TrialExpired = expired && token.Mode == LicenseMode.Trial,
            Notice = expired ? T("LicenseExpired") : otherDevice ? T("LicenseOtherDevice") : null,
        };
    }

    public Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default) => CallServerAsync(async () =>
    {
        var answer = await _server.ActivateAsync(email, key, _fingerprint.Fingerprint(), ct);
        return answer.Success ? Accept(answer.RawToken, "LicenseActivated") : Refused(answer.Error);
    });

    public Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default) => CallServerAsync(async () =>
    {
        // The server sends the trial key by e-mail; it is then activated like any other key.
        await _server.RequestTrialAsync(email, ct);
        return new LicenseResult(true, T("LicenseTrialRequested"));
    });

    public Task<LicenseResult> ValidateAsync(CancellationToken ct = default) => CallServerAsync(async () =>
    {
        if (_store.Load()?.RawToken is not { Length: > 0 } raw)
        {
            return new LicenseResult(false, T("LicenseNone"));
        }

        var answer = await _server.ValidateAsync(raw, ct);
        if (!answer.Valid)
        {
            return Refused(answer.Error);
        }

        _activeDevices = answer.ActiveDevices;
        return Accept(answer.RawToken ?? raw, "LicenseValidated");
    });

    public Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default) => CallServerAsync(async () =>
    {
        if (_store.Load()?.RawToken is not { Length: > 0 } raw)
        {
            return new LicenseResult(false, T("LicenseNone"));
        }

        await _server.DeactivateAsync(raw, ct);
        _store.Clear();
        Refresh();
        return new LicenseResult(true, T("LicenseDeactivated"));
    });

    /// <summary>
    /// A token from the server is stored only when it verifies.
    /// </summary>
    private LicenseResult Accept(string? rawToken, string messageKey)
    {
        try
        {
            _verifier.Verify(rawToken ?? "");
        }
        catch (Exception)
        {
            return new LicenseResult(false, T("LicenseTokenRejected"));
        }

        _store.Save(new StoredLicense(rawToken, DateTime.UtcNow));
        Refresh();
        return new LicenseResult(true, T(messageKey));
    }

    private static LicenseResult Refused(string? reason) => new(false,
        string.IsNullOrWhiteSpace(reason) ? T("LicenseRefused") : Localizer.Current.Format("LicenseRefusedReason", reason));

    /// <summary>
    /// A refusal (an HTTP status) or any other failure becomes an unsuccessful result, never an exception.
    /// </summary>
    private static async Task<LicenseResult> CallServerAsync(Func<Task<LicenseResult>> call)
    {
        try
        {
            return await call();
        }
        catch (HttpRequestException e) when (e.StatusCode is not null)
        {
            return new LicenseResult(false, T("LicenseRefused"));
        }
        catch (Exception)
        {
            return new LicenseResult(false, T("LicenseServerUnreachable"));
        }
    }

    private static string T(string key) => Localizer.Current[key];
}
