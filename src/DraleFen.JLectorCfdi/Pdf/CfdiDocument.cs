/*
 * Lays out a CFDI as a QuestPDF document with one page template: 25-point margins, a small grey
 * default text style, a header shown once, the content section and a three-column footer with a
 * notice and page numbers. The header and content are drawn by HeaderComponent and
 * ContentComponent, both given the same Cfdi stored at construction. GetFileName separately builds
 * a matching file name from the same model.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DraleFen.JLectorCfdi.Pdf
{
    public class CfdiDocument : IDocument
    {
        private readonly Models.Cfdi _cfdi;


        public CfdiDocument(Models.Cfdi cfdi)
        {
            _cfdi = cfdi;
        }


        public void Compose(IDocumentContainer container)
        {
            container.Page(pageDescriptor =>
            {
                pageDescriptor.Margin(25);
                pageDescriptor.DefaultTextStyle(x => x.FontSize(6.3f).FontColor(Colors.Grey.Darken2).Medium());

                // ShowOnce puts the header on the first page only, so later pages start their
                // content right under the top margin.
                pageDescriptor.Header().ShowOnce().Component(new HeaderComponent(_cfdi));

                pageDescriptor.Content().Component(new ContentComponent(_cfdi));

                pageDescriptor.Footer().Table(gd =>
                {
                    gd.ColumnsDefinition(descriptor =>
                    {
                        descriptor.RelativeColumn();
                        descriptor.RelativeColumn();
                        descriptor.RelativeColumn();
                    });

                    // The empty first cell keeps the notice in the middle column, balancing the
                    // right-aligned page counter.
                    gd.Cell();
                    gd.Cell().Element(TextCell).Text("Este documento es una representación impresa de un CFDI").FontSize(5.2f);
                    gd.Cell().AlignRight().Text(td =>
                    {
                        // Renders as current over total, for example "2/5" on the second of five
                        // pages.
                        td.CurrentPageNumber();
                        td.Span("/");
                        td.TotalPages();
                    });
                });
            });
        }


        static IContainer TextCell(IContainer container)
        {
            return container.AlignCenter().AlignMiddle();
        }


        /// <summary>The name of a CFDI's PDF, without extension: RFCs, folio, total and UUID, with "_" for what a file name can't hold.</summary>
        internal static string GetFileName(Models.Cfdi cfdi)
        {
            // Splitting on every invalid file-name character and joining with "_" swaps each one
            // for an underscore, so two invalid characters in a row give "__".
            return string.Join("_", (
                $"{cfdi.Emisor.RFC} - {cfdi.Receptor.RFC} - " +
                $"F-{cfdi.Comprobante.Folio} - {cfdi.Comprobante.Total:#,##0.00} - " +
                $"{cfdi.UUID.ToUpper()}").Split(System.IO.Path.GetInvalidFileNameChars()));
        }


        public DocumentMetadata GetMetadata()
        {
            return DocumentMetadata.Default;
        }
    }
}
