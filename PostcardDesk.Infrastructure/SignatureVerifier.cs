using System.Security.Cryptography;
using PostcardDesk.Core.Licensing;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// ECDSA P-256 / SHA-256 : la clé publique en SubjectPublicKeyInfo (DER), la signature en IEEE P1363 (r||s).
/// </summary>
public class SignatureVerifier : ISignatureVerifier
{
    /// <summary>
    /// False as well for an empty or unreadable key.
    /// </summary>
    public bool Verify(byte[] data, byte[] signature, byte[] publicKey)
    {
        if (publicKey.Length == 0)
        {
            return false;
        }

        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(publicKey, out _);
            return ecdsa.VerifyData(data, signature, HashAlgorithmName.SHA256);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }
}
