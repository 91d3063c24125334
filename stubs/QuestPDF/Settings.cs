// Stands in for QuestPDF (not served by the package registry): its global settings.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    /// <summary>The licence QuestPDF asks its users to declare; the stand-in only keeps it.</summary>
    public static LicenseType? License { get; set; }
}
