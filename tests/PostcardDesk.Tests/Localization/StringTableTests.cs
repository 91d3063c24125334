/*
 * Collects every literal string key the program's .cs and .axaml sources read and checks three
 * facts about the fr, en and it tables: each key is in each table, each formatting key has as many
 * placeholders as its callers pass arguments, and the tables share one key set. Sources walks the
 * matching top-level folders, KeyUses and FormatCalls run the regexes over that text, and Where
 * turns a match offset into a path:line label for the failure message. Each test reloads the
 * tables and rereads the sources, so no state is shared between them.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PostcardDesk.Tests.Localization;

/// <summary>
/// Reads the program's sources as they stand (every .cs and .axaml under the PostcardDesk.* folders
/// and DeskSuite/) for the string keys they use, and checks them against Strings/fr.json, en.json
/// and it.json. Keys built at run time ("Format." + ...) are outside the check.
/// </summary>
public class StringTableTests
{
    /// <summary>
    /// The names double as file names, l + ".json", and as the keys of the dictionary Tables
    /// returns.
    /// </summary>
    private static readonly string[] Languages = ["fr", "en", "it"];

    /// <summary>Where a literal key is read: T("Key") in any form, L.F / .Format, the indexer, the
    /// {l:T Key} markup under any prefix, the NavItem labels and the view helpers that hand their key
    /// to TExtension.</summary>
    private static readonly Regex[] KeyPatterns = new[]
    {
        @"\bT\(""(\w+)""\)",
        @"\b(?:F|Format)\(""(\w+)""",
        @"\bCurrent\[""(\w+)""\]",
        @"\{\w+:T\s+(\w+)\s*\}",
        @"\bnew NavItem\(""[^""]*"",\s*""(\w+)""",
        @"\b(?:LocalizedText|BuildSectionHeader|BuildQuickAction)\(""(\w+)""",
        @"\b(?:Localize|SetLocalized)\(\w+, [\w.]+, ""(\w+)""",
        @"\bBuildStatCard\((?:""[^""]*"", ){3}""(\w+)""",
        @"\bCreateSideButton\(\d+, ""[^""]*"", ""(\w+)""",
        @"\bCreateDetailRow\(""[^""]*"", ""(\w+)""",
        @"\bAddDetailRow\(\w+, \d+, ""(\w+)""",
    }.Select(p => new Regex(p)).ToArray();

    /// <summary>
    /// Kept apart from the matching entry in KeyPatterns because its match ends just after the
    /// key's closing quote, which is where argument counting starts.
    /// </summary>
    private static readonly Regex FormatCall = new(@"\b(?:F|Format)\(""(\w+)""");
    /// <summary>
    /// The lookbehind skips escaped braces, so "{{0}}" counts as no placeholder; [^}]* admits
    /// alignment and format parts, so "{0} of {1:N0}" yields {0,1}.
    /// </summary>
    private static readonly Regex Placeholder = new(@"(?<!\{)\{(\d+)[^}]*\}");

    [Fact]
    public void EveryKeyTheCodeReadsIsInEveryTable()
    {
        var tables = Tables();
        // Distinct folds identical reports, such as one key read twice on the same line.
        var missing = (from use in KeyUses()
                       from lang in Languages
                       where !tables[lang].ContainsKey(use.Key)
                       select $"{lang}.json lacks {use.Key} ({use.Where})").Distinct().ToList();
        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    [Fact]
    public void FormatKeysTakeAsManyPlaceholdersAsTheirCallersPassArguments()
    {
        var tables = Tables();
        var faults = new List<string>();
        foreach (var calls in FormatCalls().GroupBy(c => c.Key))
        {
            var counts = calls.Select(c => c.Args).Distinct().ToList();
            // When callers disagree on the count there is no single expected number, so the key is
            // reported once and its tables are not checked.
            if (counts.Count > 1)
            {
                faults.Add($"{calls.Key}: callers pass {string.Join(" or ", counts)} arguments ({string.Join(", ", calls.Select(c => c.Where))})");
                continue;
            }
            foreach (var lang in Languages)
            {
                // A missing key is left to the first test to report.
                if (!tables[lang].TryGetValue(calls.Key, out var text)) continue;
                var used = Placeholder.Matches(text).Select(m => int.Parse(m.Groups[1].Value)).ToHashSet();
                // Placeholders must be exactly 0 to n-1, repeats allowed: with two arguments "{0}
                // {0}" fails, and with none only text free of placeholders passes.
                if (!used.SetEquals(Enumerable.Range(0, counts[0])))
                    faults.Add($"{lang}.json {calls.Key} \"{text}\" uses {{{string.Join("},{", used.Order())}}} but {calls.First().Where} passes {counts[0]} argument(s)");
            }
        }
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    [Fact]
    public void TheThreeTablesHoldTheSameKeys()
    {
        var tables = Tables();
        // The union of all keys, so a key held by only one table is reported against the other
        // two.
        var all = tables.Values.SelectMany(t => t.Keys).ToHashSet();
        var missing = (from lang in Languages
                       from key in all.Order(StringComparer.Ordinal)
                       where !tables[lang].ContainsKey(key)
                       select $"{lang}.json lacks {key}, which another table holds").ToList();
        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    private static string Root() => TestData.RepositoryRoot;

    private static Dictionary<string, Dictionary<string, string>> Tables()
    {
        var strings = Path.Combine(Root(), "DeskSuite", "DeskSuite.Localization", "Strings");
        return Languages.ToDictionary(l => l,
            l => JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(strings, l + ".json")))!);
    }

    /// <summary>Each source file with its path from the root and its text.</summary>
    private static IEnumerable<(string Path, string Text)> Sources()
    {
        var root = Root();
        // Only direct children of the root are matched by prefix; DeskSuite is appended and then
        // dropped if absent.
        var folders = Directory.GetDirectories(root)
            .Where(d => Regex.IsMatch(Path.GetFileName(d), @"^PostcardDesk\."))
            .Append(Path.Combine(root, "DeskSuite"))
            .Where(Directory.Exists);
        foreach (var file in folders.SelectMany(f => Directory.EnumerateFiles(f, "*", SearchOption.AllDirectories)))
        {
            // Forward slashes let the bin/obj filter and the reported paths read the same on every
            // platform.
            var rel = Path.GetRelativePath(root, file).Replace('\\', '/');
            if ((rel.EndsWith(".cs") || rel.EndsWith(".axaml")) && !Regex.IsMatch(rel, "/(bin|obj)/"))
                yield return (rel, File.ReadAllText(file));
        }
    }

    /// <summary>
    /// The line number is the count of newlines before the match plus one.
    /// </summary>
    private static string Where(string path, string text, int index) =>
        $"{path}:{text.Take(index).Count(c => c == '\n') + 1}";

    private static IEnumerable<(string Key, string Where)> KeyUses() =>
        from src in Sources()
        from pattern in KeyPatterns
        from Match m in pattern.Matches(src.Text)
        select (m.Groups[1].Value, Where(src.Path, src.Text, m.Index));

    private static IEnumerable<(string Key, int Args, string Where)> FormatCalls() =>
        from src in Sources().Where(s => s.Path.EndsWith(".cs"))
        from Match m in FormatCall.Matches(src.Text)
        select (m.Groups[1].Value, ArgumentsAfterKey(src.Text, m.Index + m.Length), Where(src.Path, src.Text, m.Index));

    /// <summary>Counts the arguments that follow the key up to the call's closing parenthesis: the
    /// commas outside nested brackets and outside string and character literals.</summary>
    private static int ArgumentsAfterKey(string text, int i)
    {
        int depth = 0, commas = 0;
        for (char? quote = null; ; i++)
        {
            var c = text[i];
            if (quote is not null)
            {
                // A backslash skips the escaped character so that \" does not end the literal.
                if (c == '\\') i++;
                else if (c == quote) quote = null;
            }
            else if (c is '"' or '\'') quote = c;
            else if (c is '(' or '[' or '{') depth++;
            else if (c is ')' or ']' or '}' && depth-- == 0) return commas;
            else if (c == ',' && depth == 0) commas++;
        }
    }
}
