/*
 * Produces this device's fingerprint as a string, synchronously and with no arguments.
 */
namespace PostcardDesk.Core.Licensing;

public interface IDeviceFingerprintService
{
    string Fingerprint();
}
