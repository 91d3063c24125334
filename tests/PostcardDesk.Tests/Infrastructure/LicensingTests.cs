/*
 * Tests settings storage, the licence engine and signature checks without a real licence server.
 * Engine wires LicenseEngine to a file store under the test's AppPaths, a token verifier using the
 * product config, a given server client and the device fingerprint service. SignedToken builds a
 * token from base64url JSON claims, a dot, and a base64url ECDSA P-256 SHA-256 signature over the
 * encoded claims. The signing key is made by the test, so the product config does not accept it,
 * while TestProduct puts in the matching public key. GrantingServer answers every request with
 * success and one fixed token.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using DeskSuite.Localization;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;
using PostcardDesk.Core.Settings;
using PostcardDesk.Infrastructure;
using PostcardDesk.Stubs;

namespace PostcardDesk.Tests.Infrastructure;

public class LicensingTests
{
    /// <summary>
    /// Computed once for the class, so the signed claims carry this machine's fingerprint and would
    /// match the device.
    /// </summary>
    private static readonly string Fingerprint = new DeviceFingerprintService().Fingerprint();

    private static LicenseEngine Engine(AppPaths paths, ILicenseServerClient server)
    {
        var product = new ProductConfigProvider();
        return new LicenseEngine(new FileLicenseStore(paths), new LicenseTokenVerifier(new SignatureVerifier(), product),
            server, new DeviceFingerprintService(), product);
    }

    /// <summary>A full licence for this device, signed with a key the test makes (not the product's: it has none).</summary>
    private static string SignedToken(ECDsa key)
    {
        var claims = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(
            $$"""{"email":"anne@example.org","licenseType":"Personal","mode":"Full","deviceFingerprint":"{{Fingerprint}}","maxDevices":3,"issuedAt":"2026-01-01T00:00:00Z","expiresAt":null}"""));
        // The signature covers the ASCII bytes of the encoded claims text, not the decoded JSON,
        // and is appended after the dot.
        return claims + "." + Base64Url.EncodeToString(key.SignData(Encoding.ASCII.GetBytes(claims), HashAlgorithmName.SHA256));
    }

    private sealed class TestProduct(byte[] key) : IProductConfigProvider
    {
        /// <summary>
        /// Identical to the product config except for LicensePublicKey, so only the verifying key
        /// differs between the verifiers below.
        /// </summary>
        public ProductConfig Get() => new ProductConfigProvider().Get() with { LicensePublicKey = key };
    }

    /// <summary>A server that grants everything and answers with the token it was given.</summary>
    private sealed class GrantingServer(string token) : ILicenseServerClient
    {
        public Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default) =>
            Task.FromResult(new ServerActivation(true, token, null));
        public Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default) =>
            Task.FromResult(new ServerValidation(true, token, 1, null));
        public Task DeactivateAsync(string rawToken, CancellationToken ct = default) => Task.CompletedTask;
        public Task RequestTrialAsync(string email, CancellationToken ct = default) => Task.CompletedTask;
    }

    [Fact]
    public void SettingsStore_GivesDefaultsOnAFirstRunOrAnUnreadableFileAndReadsBackWhatItSaved()
    {
        using var data = new TestData();
        var paths = new AppPaths(Path.Combine(data.Root, "root"));
        var store = new JsonSettingsStore(paths);
        // With no settings file under the new root, Load gives defaults: language "fr" and every
        // flag false.
        var first = store.Load();
        Assert.Equal("fr", first.Language);
        Assert.False(first.LanguageChosen || first.TickerHidden || first.LicenseWelcomeShown);

        store.Save(new AppSettings { Language = "it", LanguageChosen = true, TickerHidden = true, LicenseWelcomeShown = true });
        // A fresh store reading the same path shows that the values came from the file, not from
        // memory.
        var again = new JsonSettingsStore(paths).Load();
        Assert.Equal("it", again.Language);
        Assert.True(again.LanguageChosen && again.TickerHidden && again.LicenseWelcomeShown);

        // Unreadable JSON falls back to defaults instead of throwing.
        File.WriteAllText(paths.SettingsFile, "{ not json");
        Assert.Equal("fr", store.Load().Language);
    }

    [Fact]
    public async Task Engine_WithNoLicence_StaysLockedAndEveryRequestToTheRefusingServerFailsWithAMessage()
    {
        using var data = new TestData();
        var engine = Engine(new AppPaths(data.Root), new RefusingLicenseServerClient());
        var changes = 0;
        // Counts StateChanged events. Staying at zero shows that initialisation, the failed
        // requests and Refresh raised no change.
        engine.StateChanged += (_, _) => changes++;
        await engine.InitializeAsync();
        Assert.Equal(LicenseMode.Locked, engine.Mode);
        Assert.False(engine.State.IsUnlocked);
        Assert.Null(engine.State.Notice);
        Assert.Null(engine.State.TrialDaysLeft(DateTime.UtcNow));

        // Checks that the localised message is real text and not the key echoed back, so the
        // comparisons below cannot match by accident.
        var refused = Localizer.Current["LicenseRefused"];
        Assert.NotEqual("LicenseRefused", refused);
        // Activation and trial requests come back with LicenseRefused. Validation and
        // deactivation, with no stored licence, give LicenseNone.
        Assert.Equal(new LicenseResult(false, refused), await engine.ActivateAsync("anne@example.org", "KEY-1234"));
        Assert.Equal(new LicenseResult(false, refused), await engine.RequestTrialAsync("anne@example.org"));
        Assert.Equal(new LicenseResult(false, Localizer.Current["LicenseNone"]), await engine.ValidateAsync());
        Assert.Equal(new LicenseResult(false, Localizer.Current["LicenseNone"]), await engine.DeactivateDeviceAsync());
        engine.Refresh();
        Assert.False(engine.State.IsUnlocked);
        Assert.Equal(0, changes);
    }

    [Fact]
    public async Task Engine_AHandWrittenOrServerSentTokenSignedWithAnotherKeyDoesNotUnlock()
    {
        using var data = new TestData();
        var paths = new AppPaths(data.Root);
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var token = SignedToken(key);
        var file = Path.Combine(paths.DataDir, "license.json");
        Directory.CreateDirectory(paths.DataDir);
        // Writes the token into license.json in the store's RawToken shape, as if it had been
        // saved earlier.
        File.WriteAllText(file, $$"""{"RawToken":"{{token}}"}""");

        var engine = Engine(paths, new RefusingLicenseServerClient());
        // The token's signature does not verify, so the engine stays locked with the
        // LicenseInvalid notice. Email and licence type are still read from the unverified claims.
        await engine.InitializeAsync();
        Assert.False(engine.State.IsUnlocked);
        Assert.Equal(Localizer.Current["LicenseInvalid"], engine.State.Notice);
        Assert.Equal(("anne@example.org", "Personal"), (engine.State.Email, engine.State.LicenseType));
        Assert.Equal(new LicenseResult(false, Localizer.Current["LicenseRefused"]), await engine.ValidateAsync());
        Assert.Equal(new LicenseResult(false, Localizer.Current["LicenseRefused"]), await engine.DeactivateDeviceAsync());
        // The refused validation and deactivation leave the stored file in place.
        Assert.True(File.Exists(file));
        Assert.False(engine.State.IsUnlocked);

        // A server that grants the request cannot unlock it either: its token does not verify, so it is not stored.
        File.Delete(file);
        // The granting server returns the same wrongly signed token. Activation rejects it with
        // LicenseTokenRejected and writes no license.json.
        var granted = Engine(paths, new GrantingServer(token));
        await granted.InitializeAsync();
        Assert.Equal(new LicenseResult(false, Localizer.Current["LicenseTokenRejected"]), await granted.ActivateAsync("anne@example.org", "KEY-1234"));
        Assert.False(File.Exists(file));
        Assert.Equal(LicenseMode.Locked, granted.Mode);
    }

    [Fact]
    public void Verifiers_AcceptOnlyWhatTheGivenPublicKeySigned()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = key.ExportSubjectPublicKeyInfo();
        var data = Encoding.UTF8.GetBytes("PostcardDesk licence");
        var signature = key.SignData(data, HashAlgorithmName.SHA256);
        var verifier = new SignatureVerifier();
        Assert.True(verifier.Verify(data, signature, publicKey));
        // Changing one letter of the data or one bit of the signature fails. So do an empty key
        // and three bytes that are not a key: Verify returns false rather than throwing.
        Assert.False(verifier.Verify(Encoding.UTF8.GetBytes("PostcardDesk licencE"), signature, publicKey));
        signature[5] ^= 1;
        Assert.False(verifier.Verify(data, signature, publicKey));
        Assert.False(verifier.Verify(data, signature, []));
        Assert.False(verifier.Verify(data, signature, [1, 2, 3]));

        var token = SignedToken(key);
        var claims = new LicenseTokenVerifier(verifier, new TestProduct(publicKey)).Verify(token);
        Assert.Equal((LicenseMode.Full, Fingerprint, (DateTime?)null), (claims.Mode, claims.DeviceFingerprint, claims.ExpiresAt));
        // Rewrites the licence type inside the claims but keeps the old signature, so the signed
        // text no longer matches.
        var tampered = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(
            Base64Url.DecodeFromChars(token.Split('.')[0])).Replace("Personal", "Business"))) + "." + token.Split('.')[1];
        Assert.Throws<CryptographicException>(() => new LicenseTokenVerifier(verifier, new TestProduct(publicKey)).Verify(tampered));

        // With the product config, Verify throws for the test-signed token. Peek reads claims
        // without checking the signature, so it returns the tampered type, and it throws
        // FormatException for text with no dot.
        var product = new LicenseTokenVerifier(verifier, new ProductConfigProvider());
        Assert.Throws<CryptographicException>(() => product.Verify(token));
        Assert.Equal("Business", product.Peek(tampered).LicenseType);
        Assert.Throws<FormatException>(() => product.Peek("no-dot"));
    }
}
