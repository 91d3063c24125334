/*
 * Checks the shared localizer. Switching language changes catalogue terms and date-based texts, an
 * unsupported language is refused, and a missing key returns the key itself. Detect and "auto" map
 * a culture to a supported language, falling back to French. The first test changes the
 * process-wide Localizer.Current and sets it back to French when done.
 */
using DeskSuite.Localization;
using PostcardDesk.Core;
using PostcardDesk.Core.Dashboard;

namespace PostcardDesk.Tests;

public class LocalizationTests
{
    /// <summary>On the UI thread, as in the program: views that other tests opened follow the switch.</summary>
    [Avalonia.Headless.XUnit.AvaloniaFact]
    public void CatalogTermsFollowTheLanguageAndFormatKeysTakeTheirArguments()
    {
        var localizer = Localizer.Current;
        // Counts LanguageChanged raises. The handler is removed in finally so the shared instance
        // does not keep a handler from this test.
        var changes = 0;
        void Count() => changes++;
        localizer.LanguageChanged += Count;
        try
        {
            Assert.True(localizer.SetLanguage("en"));
            Assert.Equal("Divided back", CatalogTerms.BackType(PostcardBackType.DividedBack));
            Assert.Equal("Not graded", CatalogTerms.GradeOrUnrated(PostcardGrade.Unknown));
            var bought = new RecentAcquisition(Guid.NewGuid(), "", "", "", "", DateTime.Now, "", new DateOnly(1905, 3, 1));
            // The same record gives different text after the switch below: "en" prints month/day
            // unpadded (3/1/1905) and "it" prints day/month padded (01/03/1905). So PurchaseText
            // follows the current language each time it is read.
            Assert.Equal("Bought on 3/1/1905", bought.PurchaseText);

            Assert.True(localizer.SetLanguage("it"));
            Assert.Equal("Retro diviso", CatalogTerms.BackType(PostcardBackType.DividedBack));
            Assert.Equal("Acquistata il 01/03/1905", bought.PurchaseText);

            // "de" is not a supported language, so SetLanguage returns false and Italian stays
            // active.
            Assert.False(localizer.SetLanguage("de"));
            Assert.Equal("it", localizer.Language);
            Assert.Equal("NoSuchKey", localizer["NoSuchKey"]);
            // Exactly two raises are expected, from the "en" and "it" switches. The refused "de"
            // raises none.
            Assert.Equal(2, changes);
        }
        finally
        {
            localizer.LanguageChanged -= Count;
            // Leaves the shared localizer in French, the language the other test classes assert
            // against.
            localizer.SetLanguage("fr");
        }
    }

    [Fact]
    public void AutoAndDetectTakeTheSystemLanguageOrFallBackToFrench()
    {
        var localizer = new Localizer();
        // it-CH maps to its language part "it". de-DE has no German catalogue and falls back to
        // "fr".
        Assert.Equal("it", localizer.Detect(new System.Globalization.CultureInfo("it-CH")));
        Assert.Equal("fr", localizer.Detect(new System.Globalization.CultureInfo("de-DE")));
        var ui = System.Globalization.CultureInfo.CurrentUICulture;
        try
        {
            // "auto" reads CurrentUICulture, so it is set to en-GB here and restored in finally so
            // it cannot leak into other tests.
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-GB");
            Assert.True(localizer.SetLanguage("auto"));
            Assert.Equal("en", localizer.Language);
        }
        finally { System.Globalization.CultureInfo.CurrentUICulture = ui; }
    }
}
