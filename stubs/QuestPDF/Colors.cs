// Stand-in for QuestPDF: the colours JCFDI's PDF files name (colours are not drawn).
namespace QuestPDF.Helpers;

public static class Colors
{
    public static class Grey
    {
        public const string Darken1 = "#757575";
        public const string Darken2 = "#616161";
        public const string Darken3 = "#424242";
    }
}
