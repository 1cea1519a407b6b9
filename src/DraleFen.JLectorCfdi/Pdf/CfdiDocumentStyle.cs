/*
 * Holds one settable, process-wide hex background colour for PDF styling.
 */
namespace DraleFen.JLectorCfdi.Pdf
{
    internal static class CfdiDocumentStyle
    {
        public static string BackgroundColor { get; set; } = "#F3F2F3";
    }
}
