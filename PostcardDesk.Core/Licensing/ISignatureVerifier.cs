/*
 * Checks a signature over data against a public key and returns a bool.
 */
namespace PostcardDesk.Core.Licensing;

public interface ISignatureVerifier
{
    bool Verify(byte[] data, byte[] signature, byte[] publicKey);
}
