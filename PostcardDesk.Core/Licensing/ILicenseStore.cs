/*
 * Persists a StoredLicense; Load may return null, and Clear removes it.
 */
namespace PostcardDesk.Core.Licensing;

public interface ILicenseStore
{
    StoredLicense? Load();
    void Save(StoredLicense license);
    void Clear();
}
