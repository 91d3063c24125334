namespace PostcardDesk.App.Services;

/// <summary>Ce que peut ouvrir un fait du bandeau (implémenté par la fenêtre principale).</summary>
public interface ITickerActions
{
    void OpenCatalogue(Guid? themeId);
    void OpenPostcardType(Guid id);
    void OpenCollection();
    void BackupNow();
}
