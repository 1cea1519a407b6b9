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

                    gd.Cell();
                    gd.Cell().Element(TextCell).Text("Este documento es una representación impresa de un CFDI").FontSize(5.2f);
                    gd.Cell().AlignRight().Text(td =>
                    {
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


        public DocumentMetadata GetMetadata()
        {
            return DocumentMetadata.Default;
        }
    }
}
