/*
 * Turns postcard enums, country codes and theme names into display text through the current
 * Localizer, and holds the value lists the editor offers. Each enum mapper looks up a fixed key
 * with T. Values it does not list fall back to an empty string or to a generic term, depending on
 * the method. The OrUnknown and OrUnrated variants add a label for the Unknown member. Theme names
 * stay as stored unless the display language is English, where a row's NameEn wins over the
 * built-in French-to-English table. EnglishSearchForms widens a search word to every synonym group
 * it belongs to.
 */
using DeskSuite.Localization;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Core;

/// <summary>
/// Localized display names and editors' suggested values for the postcard enums.
/// </summary>
public static class CatalogTerms
{
    /// <summary>True when the current display language is English.</summary>
    public static bool English => Localizer.Current.Is("en");

    /// <summary>Translated display term (without terminal colon).</summary>
    public static string T(string key) => Localizer.Current[key];

    /// <summary>
    /// Unknown and any other unlisted value reach the discard and return an empty string, so a
    /// caller that must always show text uses EraOrUnknown.
    /// </summary>
    public static string Era(PostcardEra era) => era switch
    {
        PostcardEra.Precursor => T("EraPrecursor"),
        PostcardEra.GoldenAge => T("EraGoldenAge"),
        PostcardEra.Interwar => T("EraInterwar"),
        PostcardEra.WWII => T("EraWWII"),
        PostcardEra.SemiModern => T("EraSemiModern"),
        PostcardEra.Modern => T("EraModern"),
        _ => "",
    };

    /// <summary>
    /// Only the Unknown member is special-cased here; any other value not listed in Era still comes
    /// back as an empty string.
    /// </summary>
    public static string EraOrUnknown(PostcardEra era) =>
        era == PostcardEra.Unknown ? T("EraUnknown") : Era(era);

    /// <summary>
    /// Unlike Era, the fallback is the translated unknown term, so an unlisted back type is never
    /// shown blank.
    /// </summary>
    public static string BackType(PostcardBackType b) => b switch
    {
        PostcardBackType.UndividedBack => T("BackUndivided"),
        PostcardBackType.DividedBack => T("BackDivided"),
        PostcardBackType.ModernBack => T("BackModern"),
        PostcardBackType.Precursor => T("BackPrecursor"),
        PostcardBackType.SpecialLayout => T("BackSpecialLayout"),
        _ => T("TermUnknown"),
    };

    /// <summary>
    /// HandmadePostcard and OfficialPostcard have labels here but are not in ProductionTypes; Other
    /// shares the generic TermOther key with Orientation.
    /// </summary>
    public static string ProductionType(PostcardProductionType p) => p switch
    {
        PostcardProductionType.PrintedPostcard => T("ProdPrinted"),
        PostcardProductionType.RealPhotoPostcard => T("ProdRealPhoto"),
        PostcardProductionType.ArtistPostcard => T("ProdArtist"),
        PostcardProductionType.AdvertisingPostcard => T("ProdAdvertising"),
        PostcardProductionType.HandmadePostcard => T("ProdHandmade"),
        PostcardProductionType.OfficialPostcard => T("ProdOfficial"),
        PostcardProductionType.SouvenirCard => T("ProdSouvenir"),
        PostcardProductionType.Other => T("TermOther"),
        _ => T("TermUnknown"),
    };

    /// <summary>
    /// The parameter is nullable; null reaches the discard and returns an empty string, just like
    /// an unlisted technique.
    /// </summary>
    public static string Technique(PrintTechnique? t) => t switch
    {
        PrintTechnique.Phototypie => T("TechPhototypie"),
        PrintTechnique.Heliogravure => T("TechHeliogravure"),
        PrintTechnique.Lithography => T("TechLithography"),
        PrintTechnique.Chromolithography => T("TechChromolithography"),
        PrintTechnique.Offset => T("TechOffset"),
        PrintTechnique.SilverGelatin => T("TechSilverGelatin"),
        PrintTechnique.Bromide => T("TechBromide"),
        PrintTechnique.DigitalPrint => T("TechDigital"),
        _ => "",
    };

    /// <summary>
    /// Cases are fully qualified because inside this class the simple name ColorMode also denotes
    /// this method.
    /// </summary>
    public static string ColorMode(ColorMode c) => c switch
    {
        PostcardDesk.Core.ColorMode.BlackAndWhite => T("ColorBlackAndWhite"),
        PostcardDesk.Core.ColorMode.Sepia => T("ColorSepia"),
        PostcardDesk.Core.ColorMode.Colorized => T("ColorColorized"),
        PostcardDesk.Core.ColorMode.Color => T("ColorColor"),
        PostcardDesk.Core.ColorMode.MonochromeOther => T("ColorMonochrome"),
        _ => "",
    };

    /// <summary>
    /// Qualified for the same reason as ColorMode; Other has a label here but is not offered in
    /// Orientations.
    /// </summary>
    public static string Orientation(Orientation o) => o switch
    {
        PostcardDesk.Core.Orientation.Landscape => T("OrientLandscape"),
        PostcardDesk.Core.Orientation.Portrait => T("OrientPortrait"),
        PostcardDesk.Core.Orientation.Square => T("OrientSquare"),
        PostcardDesk.Core.Orientation.Panoramic => T("OrientPanoramic"),
        PostcardDesk.Core.Orientation.Other => T("TermOther"),
        _ => "",
    };

    /// <summary>
    /// Only the six graded values have keys; everything else, Unknown included, falls to the
    /// discard.
    /// </summary>
    public static string Grade(PostcardGrade g) => g switch
    {
        PostcardGrade.Poor => T("GradePoor"),
        PostcardGrade.Fair => T("GradeFair"),
        PostcardGrade.Good => T("GradeGood"),
        PostcardGrade.VeryGood => T("GradeVeryGood"),
        PostcardGrade.Excellent => T("GradeExcellent"),
        PostcardGrade.Mint => T("GradeMint"),
        _ => "",
    };

    /// <summary>
    /// Unknown (not graded) gets the "unrated" label here; Grade alone returns an empty string for it.
    /// </summary>
    public static string GradeOrUnrated(PostcardGrade g) =>
        g == PostcardGrade.Unknown ? T("GradeUnrated") : Grade(g);

    /// <summary>
    /// The fallback is the generic storage-location term rather than an empty string.
    /// </summary>
    public static string StorageType(StorageLocationType t) => t switch
    {
        StorageLocationType.Album => T("StorageAlbum"),
        StorageLocationType.Binder => T("StorageBinder"),
        StorageLocationType.Box => T("StorageBox"),
        StorageLocationType.Sleeve => T("StorageSleeve"),
        StorageLocationType.Drawer => T("StorageDrawer"),
        StorageLocationType.Custom => T("StorageCustom"),
        _ => T("StorageLocation"),
    };

    /// <summary>ISO country label (unknown code → shown as is).</summary>
    public static string Country(string code) => (code ?? "").Trim().ToUpperInvariant() switch
    {
        "FR" => T("CountryFR"),
        "BE" => T("CountryBE"),
        "CH" => T("CountryCH"),
        "DE" => T("CountryDE"),
        "IT" => T("CountryIT"),
        "ES" => T("CountryES"),
        "LU" => T("CountryLU"),
        "MC" => T("CountryMC"),
        "NL" => T("CountryNL"),
        "GB" or "UK" => T("CountryGB"),
        "US" => T("CountryUS"),
        "" => "—",
        _ => code,
    };

    /// <summary>Theme name in the current language. In French, original name; in English, the <c>NameEn</c> on the row, or the
    /// translation table as fallback, otherwise original name.</summary>
    public static string Theme(string name, string? nameEn = null)
    {
        // Null, empty or whitespace-only names return an empty string before any lookup, so the
        // Trim below never sees null.
        if (string.IsNullOrWhiteSpace(name)) return "";
        // The test is only for English, so Italian also gets the stored name unchanged, not just
        // French.
        if (!English) return name;

        // A whitespace-only NameEn counts as missing and drops through to the table.
        if (!string.IsNullOrWhiteSpace(nameEn)) return nameEn;

        // The key is trimmed and the table ignores case, so " transports " finds "Transport"; an
        // unknown name comes back as given, untrimmed.
        return ThemeEnglish.TryGetValue(name.Trim(), out var en) ? en : name;
    }

    /// <summary>
    /// A null theme gives an empty string; otherwise the row's two names go to the string overload.
    /// </summary>
    public static string Theme(Theme? theme) => theme is null ? "" : Theme(theme.Name, theme.NameEn);

    // ===================================================================
    // EN↔FR search bridge
    // ===================================================================

    /// <summary>Known English forms of the concept behind a catalog term (own form first).</summary>
    public static IReadOnlyList<string> EnglishSearchForms(string term)
    {
        // The typed term is always first, so the result is never empty even when no group matches.
        var forms = new List<string> { term };
        // Matching is ordinal and case-sensitive on the untrimmed term. Example: "ship" equals a
        // member of the ship group and is a 4-letter prefix of "shipping", so both the harbour and
        // ship groups are merged.
        foreach (var group in SearchSynonymGroups)
        {
            // Group member: the typed term itself, or one of its prefixes (4 letters minimum —
            // "sold" triggers "soldier", "sol" does not).
            if (!group.Any(w => w == term || (term.Length >= 4 && w.StartsWith(term, StringComparison.Ordinal))))
                continue;

            // Contains skips words already collected, such as "shipping" and "port", which sit in
            // two groups; for "ship" the result is ship, harbour, harbor, port, quay, dock,
            // shipping, boat, vessel, steamer, liner.
            foreach (var w in group)
                if (!forms.Contains(w)) forms.Add(w);
        }
        return forms;
    }

    /// <summary>The stored <c>NameEn</c>, with the translation table as FALLBACK (like <see cref="Theme(string,string?)"/>).</summary>
    public static string ThemeEnglishName(string name, string? nameEn)
    {
        // Unlike Theme, this ignores the display language and has no blank-name guard, so name
        // must be non-null whenever nameEn is blank.
        if (!string.IsNullOrWhiteSpace(nameEn)) return nameEn;
        // Same trimmed, case-insensitive lookup as Theme; a name missing from the table is
        // returned unchanged.
        return ThemeEnglish.TryGetValue(name.Trim(), out var en) ? en : name;
    }

    // Groups of English forms of the same concept.
    private static readonly string[][] SearchSynonymGroups =
    {
        new[] { "harbour", "harbor", "port", "quay", "dock", "shipping" },
        new[] { "ship", "boat", "vessel", "steamer", "liner", "shipping", "port" },
        new[] { "church", "cathedral", "chapel", "abbey", "basilica" },
        new[] { "castle", "chateau", "fortress", "fort" },
        new[] { "beach", "seaside", "coast", "shore", "bathing" },
        new[] { "train", "railway", "railroad", "station", "locomotive" },
        new[] { "tram", "tramway", "streetcar" },
        new[] { "plane", "airplane", "aeroplane", "aircraft", "aviation", "airfield" },
        new[] { "street", "road", "avenue", "boulevard", "square" },
        new[] { "army", "soldier", "war", "military", "regiment", "barracks" },
        new[] { "fireman", "firemen", "firefighter", "fire" },
        new[] { "christmas", "easter", "birthday", "greeting", "festivit", "wishes" },
        new[] { "shop", "store", "trade", "market", "craft" },
        new[] { "mountain", "alps", "valley", "landscape" },
    };

    /// <summary>
    /// French theme names to English (fallback when a theme has no <c>NameEn</c>).
    /// </summary>
    private static readonly Dictionary<string, string> ThemeEnglish = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Costumes et folklore"] = "Costumes and folklore",
        ["Métiers et commerces"] = "Trades and shops",
        ["Pompiers et catastrophes"] = "Firefighters and disasters",
        ["Illustrateurs et publicité"] = "Illustrators and advertising",
        ["Histoire et armée"] = "History and military",
        ["Transports"] = "Transport",
        ["Paysages et tourisme"] = "Landscapes and tourism",
        ["Fêtes et vœux"] = "Greetings and festivities",
        ["Topographie"] = "Topography",
        ["Aviation"] = "Aviation",
        ["Rues et places"] = "Streets and squares",
        ["Gares et chemins de fer"] = "Railways",
        ["Monuments"] = "Monuments",
        ["Ports et marine"] = "Ports and shipping",
        ["Militaire"] = "Military",
    };

    /// <summary>Period suggestions in the editor.</summary>
    public static IReadOnlyList<PostcardEra> Eras { get; } =
    [
        PostcardEra.Precursor, PostcardEra.GoldenAge, PostcardEra.Interwar,
        PostcardEra.WWII, PostcardEra.SemiModern, PostcardEra.Modern
    ];
    /// <summary>
    /// Same five values, in the same order, as the BackType switch.
    /// </summary>
    public static IReadOnlyList<PostcardBackType> BackTypes { get; } =
    [
        PostcardBackType.UndividedBack, PostcardBackType.DividedBack,
        PostcardBackType.ModernBack, PostcardBackType.Precursor, PostcardBackType.SpecialLayout
    ];
    /// <summary>
    /// Offers only five production types; Handmade, Official and Other are labelled by
    /// ProductionType but not suggested here.
    /// </summary>
    public static IReadOnlyList<PostcardProductionType> ProductionTypes { get; } =
    [
        PostcardProductionType.PrintedPostcard, PostcardProductionType.RealPhotoPostcard,
        PostcardProductionType.ArtistPostcard, PostcardProductionType.AdvertisingPostcard,
        PostcardProductionType.SouvenirCard
    ];
    /// <summary>
    /// Holds non-nullable values, while Technique accepts a nullable one so an unset technique can
    /// be shown as blank.
    /// </summary>
    public static IReadOnlyList<PrintTechnique> Techniques { get; } =
    [
        PrintTechnique.Phototypie, PrintTechnique.Heliogravure, PrintTechnique.Lithography,
        PrintTechnique.Chromolithography, PrintTechnique.Offset, PrintTechnique.SilverGelatin,
        PrintTechnique.Bromide, PrintTechnique.DigitalPrint
    ];
    /// <summary>
    /// Same five modes, in the same order, as the ColorMode switch.
    /// </summary>
    public static IReadOnlyList<ColorMode> ColorModes { get; } =
    [
        PostcardDesk.Core.ColorMode.BlackAndWhite, PostcardDesk.Core.ColorMode.Sepia, PostcardDesk.Core.ColorMode.Colorized,
        PostcardDesk.Core.ColorMode.Color, PostcardDesk.Core.ColorMode.MonochromeOther
    ];
    /// <summary>
    /// Other is left out, so the editor suggests only the four concrete orientations.
    /// </summary>
    public static IReadOnlyList<Orientation> Orientations { get; } =
    [
        PostcardDesk.Core.Orientation.Landscape, PostcardDesk.Core.Orientation.Portrait,
        PostcardDesk.Core.Orientation.Square, PostcardDesk.Core.Orientation.Panoramic
    ];
    /// <summary>
    /// Unknown is absent, so the editor suggests only actual grades; an ungraded card is shown
    /// through GradeOrUnrated.
    /// </summary>
    public static IReadOnlyList<PostcardGrade> Grades { get; } =
    [
        PostcardGrade.Poor, PostcardGrade.Fair, PostcardGrade.Good,
        PostcardGrade.VeryGood, PostcardGrade.Excellent, PostcardGrade.Mint
    ];
    /// <summary>
    /// Custom is included; the generic fallback term used by StorageType has no entry in this list.
    /// </summary>
    public static IReadOnlyList<StorageLocationType> StorageTypes { get; } =
    [
        StorageLocationType.Album, StorageLocationType.Binder, StorageLocationType.Box,
        StorageLocationType.Sleeve, StorageLocationType.Drawer, StorageLocationType.Custom
    ];
}
