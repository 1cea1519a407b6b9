// Stand-in for QuestPDF: writes the lines of each page onto A4 pages with PdfSharpCore (the header once,
// the content flowing over as many pages as it takes, the footer on every page with its "page/total").
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Fluent;

namespace QuestPDF;

/// <summary>
/// Every image is drawn as an 80-point square at the left margin, and the items of a row and the
/// cells of a table row are joined on one text line, where QuestPDF fits images to their area and
/// lays items and cells side by side.
/// </summary>
internal static class PdfWriter
{
    private const string FontFamily = "DejaVu Sans";
    private const double ImageSize = 80;

    // PdfSharpCore keeps fonts in shared caches: one document is written at a time.
    private static readonly Lock _lock = new();

    public static void Write(List<PageDescriptor> pageDescriptors, string filePath)
    {
        lock (_lock)
        {
            using PdfDocument document = new();
            foreach (PageDescriptor descriptor in pageDescriptors)
                WritePages(document, descriptor);
            document.Save(filePath);
        }
    }

    private static void WritePages(PdfDocument document, PageDescriptor descriptor)
    {
        // Text is set in the regular style at the page's default size only, so bold and per-text
        // sizes never show.
        XFont font = new(FontFamily, descriptor.Style.Size, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        double lineHeight = font.GetHeight() * 1.2;
        double margin = descriptor.MarginSize;
        List<Line> footer = Flattener.Lines(descriptor.FooterContainer).ToList();

        List<PdfPage> pages = [];
        XGraphics? graphics = null;
        double y = 0, width = 0, bottom = 0;

        void NewPage()
        {
            graphics?.Dispose();
            PdfPage page = document.AddPage();
            page.Size = PageSize.A4;
            pages.Add(page);
            graphics = XGraphics.FromPdfPage(page);
            width = page.Width.Point - 2 * margin;
            bottom = page.Height.Point - margin - footer.Count * lineHeight;
            y = margin;
        }

        void Reserve(double height)
        {
            if (graphics is null || y + height > bottom)
                NewPage();
        }

        NewPage();
        foreach (Line line in Flattener.Lines(descriptor.HeaderContainer).Concat(Flattener.Lines(descriptor.ContentContainer)))
        {
            if (line.Image is not null)
            {
                Reserve(ImageSize);
                XImage image = XImage.FromStream(() => new MemoryStream(line.Image));
                graphics!.DrawImage(image, margin, y, ImageSize, ImageSize);
                y += ImageSize;
            }
            else if (line.Rule)
            {
                Reserve(lineHeight);
                graphics!.DrawLine(XPens.Gray, margin, y + lineHeight / 2, margin + width, y + lineHeight / 2);
                y += lineHeight;
            }
            else
            {
                foreach (string text in Wrap(graphics!, font, Join(line, 0, 0), width))
                {
                    Reserve(lineHeight);
                    graphics!.DrawString(text, font, XBrushes.Black, new XRect(margin, y, width, lineHeight), XStringFormats.TopLeft);
                    y += lineHeight;
                }
            }
        }

        graphics?.Dispose();

        for (int i = 0; i < pages.Count; i++)
        {
            using XGraphics pageGraphics = XGraphics.FromPdfPage(pages[i], XGraphicsPdfPageOptions.Append);
            double footerY = pages[i].Height.Point - margin - footer.Count * lineHeight;
            foreach (Line line in footer)
            {
                pageGraphics.DrawString(Join(line, i + 1, pages.Count), font, XBrushes.Black,
                    new XRect(margin, footerY, width, lineHeight), XStringFormats.TopLeft);
                footerY += lineHeight;
            }
        }
    }

    private static string Join(Line line, int pageNumber, int totalPages)
        => string.Concat(line.Pieces.Select(piece => piece.Kind switch
        {
            PieceKind.PageNumber => pageNumber.ToString(),
            PieceKind.TotalPages => totalPages.ToString(),
            _ => piece.Text
        }));

    /// <summary>Breaks the text into lines that fit the width, between words, or inside a word too long for one line.</summary>
    private static IEnumerable<string> Wrap(XGraphics graphics, XFont font, string text, double width)
    {
        string current = string.Empty;
        foreach (string word in text.Split(' '))
        {
            string candidate = current.Length == 0 ? word : current + " " + word;
            if (graphics.MeasureString(candidate, font).Width <= width)
            {
                current = candidate;
                continue;
            }

            if (current.Length > 0)
                yield return current;
            current = word;

            while (current.Length > 1 && graphics.MeasureString(current, font).Width > width)
            {
                int fits = current.Length - 1;
                while (fits > 1 && graphics.MeasureString(current[..fits], font).Width > width)
                    fits--;
                yield return current[..fits];
                current = current[fits..];
            }
        }

        if (current.Trim().Length > 0)
            yield return current;
    }
}
