using System.Security.Cryptography;
using System.Text;
using PostcardDesk.Core.Licensing;

namespace PostcardDesk.Infrastructure;

/// <summary>Empreinte stable du poste : SHA-256 du nom de la machine, de l'utilisateur et du système.</summary>
public class DeviceFingerprintService : IDeviceFingerprintService
{
    /// <summary>
    /// The OS is taken as its platform only, so a system update does not change the fingerprint.
    /// </summary>
    public string Fingerprint() => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        $"{Environment.MachineName}|{Environment.UserName}|{Environment.OSVersion.Platform}"))).ToLowerInvariant();
}
