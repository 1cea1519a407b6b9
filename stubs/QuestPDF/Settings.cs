// Stand-in for QuestPDF: its global settings, accepted and kept.
namespace QuestPDF;

public static class Settings
{
    public static Infrastructure.LicenseType? License { get; set; }

    public static bool CheckIfAllTextGlyphsAreAvailable { get; set; } = true;
}
