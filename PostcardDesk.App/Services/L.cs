using DeskSuite.Localization;

namespace PostcardDesk.App.Services;

/// <summary>
/// Accès rapide aux traductions depuis le code.
/// </summary>
public static class L
{
    /// <summary>
    /// Reads Localizer.Current on every call, so results follow the current language.
    /// </summary>
    public static string T(string key) => Localizer.Current[key];
    public static string F(string key, params object[] args) => Localizer.Current.Format(key, args);

    public static bool IsEnglish => Localizer.Current.Is("en");
}
