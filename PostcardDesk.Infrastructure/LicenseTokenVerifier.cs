using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// Jeton de licence : base64url(revendications JSON) "." base64url(signature des caractères avant le point).
/// </summary>
public class LicenseTokenVerifier : ILicenseTokenVerifier
{
    /// <summary>
    /// Web defaults match property names case-insensitively and in camelCase, and enum claims may
    /// be given by name.
    /// </summary>
    private static readonly JsonSerializerOptions ClaimsOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly ISignatureVerifier _signatures;
    private readonly IProductConfigProvider _product;

    public LicenseTokenVerifier(ISignatureVerifier signatures, IProductConfigProvider product)
    {
        _signatures = signatures;
        _product = product;
    }

    /// <summary>
    /// Throws FormatException for a malformed token and CryptographicException when the signature
    /// does not match the product's public key.
    /// </summary>
    public LicenseToken Verify(string rawToken)
    {
        var (claims, signature) = Split(rawToken);
        // The signature covers the ASCII text of the claims part exactly as it appears in the
        // token, not the decoded JSON, so it is checked before anything is read.
        if (!_signatures.Verify(Encoding.ASCII.GetBytes(claims), Base64Url.DecodeFromChars(signature), _product.Get().LicensePublicKey))
        {
            throw new CryptographicException("The licence token's signature does not match.");
        }

        return Read(claims);
    }

    /// <summary>
    /// This reads the claims without checking the signature.
    /// </summary>
    public LicenseToken Peek(string rawToken) => Read(Split(rawToken).Claims);

    private static (string Claims, string Signature) Split(string rawToken)
    {
        // Surrounding whitespace is dropped first, and a token with no dot or more than one dot is
        // rejected.
        var parts = rawToken.Trim().Split('.');
        return parts.Length == 2 ? (parts[0], parts[1]) : throw new FormatException("A licence token has two parts.");
    }

    private static LicenseToken Read(string claims) =>
        JsonSerializer.Deserialize<LicenseToken>(Base64Url.DecodeFromChars(claims), ClaimsOptions)
        ?? throw new FormatException("The licence token holds no claims.");
}
