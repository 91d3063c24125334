namespace PostcardDesk.Core.Settings;

/// <summary>
/// Persisted user settings. <see cref="Language"/> = language
/// <em>override</em> (<c>"fr"</c> | <c>"en"</c> | <c>"it"</c> | <c>"auto"</c>).
/// </summary>
public class AppSettings
{
    /// <summary>First launch: license notice already acknowledged → do not show again.</summary>
    public bool LicenseWelcomeShown { get; set; }

    /// <summary>
    /// Preferred language: <c>"fr"</c> (French), <c>"en"</c> (English),
    /// <c>"it"</c> (Italian) or <c>"auto"</c> (OS language). Default <c>"fr"</c>.
    /// </summary>
    public string Language { get; set; } = "fr";

    /// <summary>
    /// Language already chosen explicitly by the user.
    /// </summary>
    public bool LanguageChosen { get; set; }

    /// <summary>Cosmetic — hide the ticker.</summary>
    public bool TickerHidden { get; set; }
}
