namespace DeskSuite.Localization;

/// <summary>A language the tables hold: its code and its own name, as the language picker shows it.</summary>
public sealed record LanguageInfo(string Code, string Name)
{
    public override string ToString() => Name;
}
