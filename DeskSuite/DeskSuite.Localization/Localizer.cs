using System.Globalization;
using System.Text.Json;

namespace DeskSuite.Localization;

/// <summary>
/// Translated texts from the string tables embedded in this assembly (Strings/&lt;code&gt;.json).
/// A key missing from the table of the current language reads back as the key itself.
/// </summary>
public sealed class Localizer
{
    private static readonly Dictionary<string, IReadOnlyDictionary<string, string>> Tables = new();

    /// <summary>The translator the whole program shares.</summary>
    public static Localizer Current { get; } = new();

    public IReadOnlyList<LanguageInfo> Languages { get; } =
        [new("fr", "Français"), new("en", "English"), new("it", "Italiano")];

    /// <summary>Code of the current language: "fr" (default), "en" or "it".</summary>
    public string Language { get; private set; } = "fr";

    public CultureInfo Culture => CultureInfo.GetCultureInfo(Language);

    public event Action? LanguageChanged;

    public string this[string key] => Table(Language).TryGetValue(key, out var text) ? text : key;

    public string Format(string key, params object[] args) => string.Format(Culture, this[key], args);

    public bool Is(string code) => string.Equals(Language, code, StringComparison.OrdinalIgnoreCase);

    /// <summary>The supported language of a culture or of its parents, else the default "fr".</summary>
    public string Detect(CultureInfo culture)
    {
        for (var c = culture; !string.IsNullOrEmpty(c.Name); c = c.Parent)
            if (Languages.Any(l => l.Code == c.TwoLetterISOLanguageName))
                return c.TwoLetterISOLanguageName;
        return "fr";
    }

    /// <summary>Switches to a supported code, or to the system language for "auto"; false refuses an unknown code.</summary>
    public bool SetLanguage(string code)
    {
        if (string.Equals(code, "auto", StringComparison.OrdinalIgnoreCase))
            code = Detect(CultureInfo.CurrentUICulture);
        var language = Languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        if (language is null) return false;
        if (language.Code == Language) return true;
        Language = language.Code;
        LanguageChanged?.Invoke();
        return true;
    }

    private static IReadOnlyDictionary<string, string> Table(string code)
    {
        lock (Tables)
        {
            if (Tables.TryGetValue(code, out var table)) return table;
            using var stream = typeof(Localizer).Assembly.GetManifestResourceStream($"DeskSuite.Localization.Strings.{code}.json");
            table = stream is null
                ? new Dictionary<string, string>()
                : JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
            return Tables[code] = table;
        }
    }
}
