using System;
using System.Collections.Generic;
using System.Globalization;
using DeskSuite.Localization;
using PostcardDesk.Core.Settings;

namespace PostcardDesk.App.Services;

/// <summary>
/// Langue choisie + application à la culture .NET courante (dates, nombres).
/// </summary>
public sealed class LanguageService : IDisposable
{
    private readonly ISettingsStore _store;
    private readonly Localizer _localizer;
    private readonly Action _onLanguageChanged;

    public LanguageService(ISettingsStore store) : this(store, Localizer.Current)
    {
    }

    /// <summary>Pour les tests : un traducteur dédié plutôt que le statique partagé.</summary>
    public LanguageService(ISettingsStore store, Localizer localizer)
    {
        _store = store;
        _localizer = localizer;
        // The stored language is applied before the culture so that the first culture matches it.
        _localizer.SetLanguage(_store.Load().Language);
        ApplyCulture();
        // The culture is reapplied before Changed fires, so listeners already format with the new
        // culture.
        _onLanguageChanged = () =>
        {
            ApplyCulture();
            Changed?.Invoke();
        };
        _localizer.LanguageChanged += _onLanguageChanged;
    }

    /// <summary>Stops following the translator, which outlives the service provider that made this service.</summary>
    public void Dispose() => _localizer.LanguageChanged -= _onLanguageChanged;

    public string Current => _localizer.Language;
    public bool IsEnglish => _localizer.Is("en");
    public IReadOnlyList<LanguageInfo> Available => _localizer.Languages;

    public event Action? Changed;

    /// <summary>Applique la culture de la langue choisie aux dates et aux nombres pendant l'exécution.</summary>
    private void ApplyCulture()
    {
        var culture = _localizer.Culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // Default thread cultures make threads created later use the same culture.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }

    public void Set(string language)
    {
        // If SetLanguage refuses the language, the settings are left untouched.
        if (!_localizer.SetLanguage(language)) return;
        var s = _store.Load();
        // Stores the localizer's value rather than the argument.
        s.Language = _localizer.Language;
        _store.Save(s);
    }

    /// <summary>Première ouverture : langue du poste, sauf si l'utilisatrice a déjà choisi.</summary>
    public void ApplyFirstRunDetection()
    {
        var s = _store.Load();
        if (s.LanguageChosen) return;
        Set(_localizer.Detect(CultureInfo.CurrentUICulture));
        // Reloaded because Set saved its own copy; saving the older s would overwrite the new
        // language.
        s = _store.Load();
        s.LanguageChosen = true;
        _store.Save(s);
    }
}
