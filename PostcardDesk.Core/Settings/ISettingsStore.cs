/*
 * Loads and saves the whole AppSettings object synchronously, with no partial updates.
 */
namespace PostcardDesk.Core.Settings;

public interface ISettingsStore
{
    AppSettings Load();
    void Save(AppSettings settings);
}
