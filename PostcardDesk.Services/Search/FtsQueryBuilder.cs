using System.Text;

namespace PostcardDesk.Services.Search;

/// <summary>
/// Turns the text a user types into an FTS5 MATCH expression for <c>PostcardSearch</c>: every word
/// (letters and digits) as a quoted prefix term, all required.
/// </summary>
public static class FtsQueryBuilder
{
    /// <summary>Null when no searchable word remains.</summary>
    public static string? Build(string query)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        foreach (var c in (query ?? "") + " ")
        {
            if (char.IsLetterOrDigit(c)) { word.Append(c); continue; }
            if (word.Length > 0) words.Add($"\"{word}\"*");
            word.Clear();
        }
        return words.Count == 0 ? null : string.Join(' ', words);
    }
}
