/*
 * Renders the body of a CFDI invoice PDF with QuestPDF: optional related-CFDI and
 * global-information tables, the line-item table with per-item taxes, optional payment and payroll
 * complement sections, and a footer with a QR code, the digital seals and the SAT certification
 * chain. Compose is the single entry point. It reads the Cfdi given to the constructor and passes
 * each section to a private method as a QuestPDF element callback. The three static container
 * styles are shared by every table, so header, text and number cells keep the same borders and
 * alignment. Payroll documents get a different footer, which leaves out the totals block.
 */
using DraleFen.JLectorCfdi.Models;
using static DraleFen.JLectorCfdi.Models.Conceptos;
using QRCoder;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DraleFen.JLectorCfdi.Pdf;

internal class ContentComponent : IComponent
{
    /// <summary>
    /// Source document for every section; read only and set once in the constructor.
    /// </summary>
    private readonly Cfdi _cfdi;
    /// <summary>
    /// Catalog shared by all instances and created once for the type. It turns tax codes from items
    /// and totals into display names.
    /// </summary>
    private static readonly CatalogoCfdi _cat = new();

    /// <summary>
    /// Style for label cells: a thin border, a shaded background from the document style, and
    /// content centered both ways. It is passed to Element(), so Text() can be chained after it.
    /// </summary>
    private static IContainer HeaderCell(IContainer container) =>
        container.Border(.2f).Background(CfdiDocumentStyle.BackgroundColor).AlignCenter().AlignMiddle();

    /// <summary>
    /// Style for plain value cells: the same thin border as labels but no background, with content
    /// centered both ways.
    /// </summary>
    private static IContainer TextCell(IContainer container) =>
        container.Border(.2f).AlignCenter().AlignMiddle();

    /// <summary>
    /// Numeric cells are right aligned with 3 points of right padding, so figures line up by their
    /// last digit without touching the border.
    /// </summary>
    private static IContainer NumberCell(IContainer container) =>
        container.Border(.2f).PaddingRight(3).AlignRight().AlignMiddle();

    #region Constructors

    public ContentComponent(Cfdi cfdi)
    {
        _cfdi = cfdi;
    }
    #endregion

    #region Compose Methods
    /// <summary>
    /// Each item is added to one column, so sections stack vertically in the order written here.
    /// Reordering these calls reorders the page.
    /// </summary>
    public void Compose(IContainer container)
    {
        container.Column(columnDescriptor =>
        {
            // The relations table appears only when the relation type is non-empty; a null or
            // empty TipoRelacion hides it even if related UUIDs exist.
            if (!string.IsNullOrEmpty(_cfdi.CfdiRelacionados.TipoRelacion))
                columnDescriptor.Item().Element(RelationsTable);

            // Global information is shown only when Periodicidad is set.
            if (!string.IsNullOrEmpty(_cfdi.InformacionGlobal.Periodicidad))
                columnDescriptor.Item().Element(GlobalInformationTable);

            // Fixed 5-point gap between the optional tables and the products table.
            columnDescriptor.Item().Height(5);

            columnDescriptor.Item().Element(ComposeProductsTable);

            if (_cfdi.ComplementoPagos.Pagos.Count > 0)
            {
                // A new component is built on each render with the same Cfdi, and only its table
                // method is handed to the column as the element callback.
                PaymentComplementComponent paymentComplementComponent = new(_cfdi);
                columnDescriptor.Item().Element(paymentComplementComponent.ComposePaymentsTable);


            }
            // A non-empty FechaPago marks a payroll document: it adds the payroll section here and
            // selects the compact footer below.
            if (!string.IsNullOrEmpty(_cfdi.ComplementoNomina.FechaPago))
            {
                PayrollComplementComponent payrollComplementComponent = new(_cfdi);
                columnDescriptor.Item().Element(payrollComplementComponent.PayrollComplementTable);
            }

            // This is the same test as above, negated, so exactly one footer variant is rendered.
            // Non-payroll documents get the totals block plus the certification row; payroll
            // documents get the 4-point certification block.
            if (string.IsNullOrEmpty(_cfdi.ComplementoNomina.FechaPago))
            {
                columnDescriptor.Item().Element(ComposeTotalTaxes);
                columnDescriptor.Item().Element(ComposeCertification);
            }
            else
            {
                columnDescriptor.Item().DefaultTextStyle(x => x.FontSize(4)).Element(ComposeCertificationWithoutTotalTaxes);
            }
        });
    }
    /// <summary>
    /// Three equal columns. The title spans all three in the header, followed by one data row of
    /// year, months and periodicity; because the title is in the header, it repeats if the table
    /// breaks across pages.
    /// </summary>
    private void GlobalInformationTable(IContainer container)
    {
        container.PaddingTop(5).PaddingBottom(5).Table(table =>
        {
            table.ColumnsDefinition(columnsDefinition =>
            {
                for (int i = 0; i < 3; i++) columnsDefinition.RelativeColumn();
            });

            table.Header(header =>
            {
                header.Cell().ColumnSpan(3).Element(HeaderCell).Text("Información Global").Bold();
                header.Cell().Element(HeaderCell).Text("Año").Bold();
                header.Cell().Element(HeaderCell).Text("Meses").Bold();
                header.Cell().Element(HeaderCell).Text("Periodicidad").Bold();
            });

            // Año goes through ToString because Text expects a string; Meses and Periodicidad are
            // printed as stored.
            table.Cell().Element(TextCell).Text(_cfdi.InformacionGlobal.Año.ToString());
            table.Cell().Element(TextCell).Text(_cfdi.InformacionGlobal.Meses);
            table.Cell().Element(TextCell).Text(_cfdi.InformacionGlobal.Periodicidad);
        });
    }
    /// <summary>
    /// Five equal columns: the relation label takes one and its value takes four. Each related UUID
    /// then gets its own full-width row.
    /// </summary>
    private void RelationsTable(IContainer container)
    {
        container.PaddingTop(5).PaddingBottom(5).Table(table =>
        {
            table.ColumnsDefinition(columnsDefinition =>
            {
                for (int i = 0; i < 5; i++) columnsDefinition.RelativeColumn();
            });

            table.Header(header =>
            {
                header.Cell().ColumnSpan(1).Element(HeaderCell).Text("Tipo de Relación").Bold();
                header.Cell().ColumnSpan(4).Border(.2f).PaddingLeft(5).AlignMiddle().Text(_cfdi.CfdiRelacionados.TipoRelacion);

                // The title is singular for zero or one related CFDI and plural for two or more.
                if (_cfdi.CfdiRelacionados.GetCfdiRelacionados().Count > 1)
                    header.Cell().ColumnSpan(5).Element(HeaderCell).Text("CFDI Relacionados").Bold();
                else
                    header.Cell().ColumnSpan(5).Element(HeaderCell).Text("CFDI Relacionado").Bold();
            });

            // The related list is fetched again here, separately from the count check above, and
            // each entry contributes only its UUID.
            foreach (var x in _cfdi.CfdiRelacionados.GetCfdiRelacionados())
            {
                table.Cell().ColumnSpan(5).Border(.2f).PaddingLeft(5).AlignMiddle().Text(x.UUID);
            }
        });
    }

    /// <summary>
    /// Footer used for payroll documents. It has the same QR and seals as ComposeTotalTaxes, but
    /// its 13-column right block holds the certification chain and SAT details instead of totals.
    /// The 27 relative columns split as 5 for the QR, 9 for the seals and 13 for the right block.
    /// </summary>
    private void ComposeCertificationWithoutTotalTaxes(IContainer container)
    {
        // Sets a 4-point default text size, though every span below overrides it with 5.2.
        container.DefaultTextStyle(x => x.FontSize(4)).Table(td =>
        {
            td.ColumnsDefinition(tcdd =>
            {
                for (int i = 1; i <= 27; i++)
                    tcdd.RelativeColumn();
            });

            #region QR
            td.Cell().ColumnSpan(5).ShowEntire().Column(cd =>
            {
                // Builds the QR payload by appending query parameters: id from the UUID, re from
                // the issuer RFC, then nr with the receiver's foreign tax id when present or rr
                // with the receiver RFC otherwise. It adds tt with the total and fe with the last
                // 8 characters of the seal. The "0.##" format drops trailing zeros, e.g. 1160.50
                // gives "1160.5" and 1160.00 gives "1160". Sello must have at least 8 characters;
                // a null or shorter seal throws here.
                string text =
                    $"https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id={_cfdi.UUID}" +
                    $"&re={_cfdi.Emisor.RFC}" +
                    (!string.IsNullOrEmpty(_cfdi.Receptor.NumRegIdTrib) ? $"&nr={_cfdi.Receptor.NumRegIdTrib}" : $"&rr={_cfdi.Receptor.RFC}") +
                    $"&tt={_cfdi.Comprobante.Total:0.##}" +
                    $"&fe={_cfdi.Comprobante.Sello.Substring(_cfdi.Comprobante.Sello.Length - 8, 8)}";
                using QRCodeGenerator qrGenerator = new();
                using QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
                using PngByteQRCode pngByteQRCode = new(qrCodeData);
                // Renders the PNG at 20 pixels per QR module with error-correction level Q. The
                // using declarations dispose the QR objects when the lambda ends, and only the
                // byte array is passed on.
                byte[] qrCodeAsPngByteArr = pngByteQRCode.GetGraphic(20);
                // Height caps the QR at 105 points and FitArea scales it to fit, while the
                // negative left padding pulls it toward the cell edge. ShowEntire on the cell
                // keeps the QR from being split across pages.
                cd.Item().Height(105).PaddingLeft(-5.5f).PaddingTop(1).Image(qrCodeAsPngByteArr).FitArea();
            });
            #endregion

            // Seals column. Null seals print as empty text, and the spacer items keep the two
            // seals visually apart.
            td.Cell().ColumnSpan(9).PaddingLeft(-5).Column(cd =>
            {
                cd.Item().Height(5);
                cd.Item().Text(x =>
                {
                    x.Span("Sello digital del CFDI: ").FontSize(5.2f).Bold();
                    x.Span(_cfdi.Comprobante.Sello ?? "").FontSize(5.2f);
                });
                cd.Item().Height(5);
                cd.Item().PaddingTop(-1).Text(x =>
                {
                    x.Span("Sello digital del SAT: ").FontSize(5.2f).Bold();
                    x.Span(_cfdi.Comprobante.SelloSAT ?? "").FontSize(5.2f);
                });
            });

            // The chain is built pipe-separated and wrapped in double pipes as
            // ||version|UUID|timestamp|provider RFC|SelloCFD|certificate number||. A "|Leyenda"
            // segment is inserted after the provider RFC only when Leyenda is non-empty.
            td.Cell().ColumnSpan(13).PaddingTop(5).PaddingLeft(3).Column(cd =>
            {
                cd.Item().Text(x =>
                {
                    x.Span("Cadena original del complemento de certificación digital del SAT: ")
                    .Bold().FontSize(5.2f);
                    x.Span($"||{_cfdi.Comprobante.VersionTimbreFiscalDigital}|" +
                    $"{_cfdi.UUID}|" +
                    $"{_cfdi.Comprobante.FechaTimbrado:yyyy-MM-ddTHH:mm:ss}|" +
                    $"{_cfdi.Comprobante.RfcProvCertif}" +
                    $"{(!string.IsNullOrEmpty(_cfdi.Comprobante.Leyenda) ? "|" + _cfdi.Comprobante.Leyenda : string.Empty)}" +
                    $"|{_cfdi.Comprobante.SelloCFD}|" +
                    $"{_cfdi.Comprobante.NoCertificadoSAT}||")
                    .FontSize(5.2f);
                });

                cd.Item().Text(ct =>
                {
                    ct.Span("RFC del proveedor de certificación: ")
                    .Bold().FontSize(5.2f);
                    ct.Span(_cfdi.Comprobante.RfcProvCertif ?? "").FontSize(5.2f);
                });

                cd.Item().Text(d =>
                {
                    d.Span("Fecha y hora de certificación: ").Bold().FontSize(5.2f);
                    // The "s" sortable format yields the same yyyy-MM-ddTHH:mm:ss shape used
                    // inside the chain above.
                    d.Span($"{_cfdi.Comprobante.FechaTimbrado:s}").FontSize(5.2f);
                });

                cd.Item().Text(dr =>
                {
                    dr.Span("No. de serie del certificado SAT: ")
                    .Bold().FontSize(5.2f);
                    dr.Span(_cfdi.Comprobante.NoCertificadoSAT ?? "").FontSize(5.2f);
                });
            });
        });
    }
    /// <summary>
    /// Products table over 30 relative columns. Each concept emits a data row, a description row,
    /// optionally a tax header and one row per transferred or withheld tax, then a separator and a
    /// gap. Every row's spans add up to 30; any mismatch shifts the following cells into the wrong
    /// columns.
    /// </summary>
    private void ComposeProductsTable(IContainer container)
    {
        container.PaddingTop(3).Table(table =>
        {
            #region TableConfiguration

            // step 1
            table.ColumnsDefinition(columns =>
            {
                for (int i = 1; i <= 30; i++)
                    columns.RelativeColumn();
            });

            // step 2
            table.Cell().ColumnSpan(30).Height(5);

            // Header spans are 1, 4, 2, 2, 2, 3, 4, 4, 4, 4, which totals 30 and matches the data
            // row below.
            table.Header(x =>
            {
                x.Cell().ColumnSpan(1).Element(HeaderCell).AlignMiddle().AlignCenter().Text("#").Bold();
                x.Cell().ColumnSpan(4).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Identificación").Bold();
                x.Cell().ColumnSpan(2).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Clave\nProd. Serv.").Bold();
                x.Cell().ColumnSpan(2).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Cantidad").Bold();
                x.Cell().ColumnSpan(2).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Clave\nde Unidad").Bold();
                x.Cell().ColumnSpan(3).Element(HeaderCell).AlignCenter().Text("Unidad").Bold();
                x.Cell().ColumnSpan(4).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Valor Unitario").Bold();
                x.Cell().ColumnSpan(4).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Importe").Bold();
                x.Cell().ColumnSpan(4).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Descuento").Bold();
                x.Cell().ColumnSpan(4).Element(HeaderCell).AlignMiddle().AlignCenter().Text("Subtotal").Bold();
            });

            // step 3
            table.Cell().ColumnSpan(30).BorderColor(Colors.Grey.Darken1).BorderBottom(1);
            #endregion

            #region TableContent
            int counter = 0;
            foreach (var item in _cfdi.Conceptos)
            {
                // The counter is incremented before formatting, so items are numbered from 1, and
                // "#,##0" adds group separators, e.g. 1234 prints "1,234".
                table.Cell().ColumnSpan(1).Element(TextCell).Text($"{counter = ++counter:#,##0}").Bold();
                table.Cell().ColumnSpan(4).Element(TextCell).Text(item.NoIdentificacion);
                table.Cell().ColumnSpan(2).Element(TextCell).Text(item.ClaveProdServ);
                // Quantity keeps up to six decimals with no padding, e.g. 2.5 prints "2.5" and 3
                // prints "3".
                table.Cell().ColumnSpan(2).Element(TextCell).Text($"{item.Cantidad:#,##0.######}");
                table.Cell().ColumnSpan(2).Element(TextCell).Text(item.ClaveUnidad);
                table.Cell().ColumnSpan(3).Element(TextCell).Text(item.Unidad);
                // Money columns always show two decimals and up to six, e.g. 1234.5 prints
                // "1,234.50" and 0.1234567 rounds to "0.123457".
                table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.ValorUnitario:#,##0.00####}");
                table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Importe:#,##0.00####}");
                table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Descuento:#,##0.00####}");
                table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Subtotal:#,##0.00####}").Bold();
                // Second row for each item: the description label and value take 3+21 columns, and
                // the tax-object label and value take 2+4.
                table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Descripción:").Bold();
                table.Cell().ColumnSpan(21).Border(.2f).AlignMiddle().PaddingLeft(3).Text(item.Descripcion ?? "");
                table.Cell().ColumnSpan(2).Element(HeaderCell).Text("Objeto Impuesto:").Bold();
                table.Cell().ColumnSpan(4).Border(.2f).AlignMiddle().PaddingLeft(3).Text(item.ObjetoImpuesto ?? "");
                // The tax block is emitted only when the item has at least one transferred or
                // withheld tax; otherwise the item ends after the description row. The first 9
                // columns of its header are a blank spacer when both pedimento and cuenta predial
                // are blank or whitespace; otherwise they hold those two labels across 4+5
                // columns.
                if (item.Impuestos.Traslados.Count > 0 || item.Impuestos.Retenciones.Count > 0)
                {
                    // Mostrar cabecera
                    if (string.IsNullOrWhiteSpace(item.InformacionAduanera.NumeroPedimento) && string.IsNullOrWhiteSpace(item.CuentaPredial))
                        table.Cell().ColumnSpan(9);
                    else
                    {
                        table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Pedimento");
                        table.Cell().ColumnSpan(5).Element(HeaderCell).Text("Cuenta Predial");
                    }
                    table.Cell().ColumnSpan(2).Element(HeaderCell).Text("Impuesto");
                    table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Tipo");
                    table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Base");
                    table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tipo Factor");
                    table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tasa o Cuota");
                    table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Importe");

                    // Mostrar valores de traslados
                    for (int it = 0; it < item.Impuestos.Traslados.Count; it++)
                    {
                        // Only the first transferred-tax row carries the pedimento and cuenta
                        // predial values, or the blank 9 columns. Later rows start with an empty
                        // 9-column spacer so the tax columns stay aligned.
                        if (it == 0)
                        {
                            if (string.IsNullOrWhiteSpace(item.InformacionAduanera.NumeroPedimento) && string.IsNullOrWhiteSpace(item.CuentaPredial))
                                table.Cell().ColumnSpan(9);
                            else
                            {
                                table.Cell().ColumnSpan(4).Element(TextCell).Text(item.InformacionAduanera.NumeroPedimento ?? "");
                                table.Cell().ColumnSpan(5).Element(TextCell).Text(item.CuentaPredial ?? "");
                            }

                            // The tax code is mapped to a display name through the shared catalog;
                            // a null result prints as empty text.
                            table.Cell().ColumnSpan(2).Element(TextCell).Text(_cat.Impuesto[item.Impuestos.Traslados[it].Impuesto] ?? "");
                            table.Cell().ColumnSpan(3).Element(TextCell).Text("Trasladado");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].Base:#,##0.00####}");
                            table.Cell().ColumnSpan(4).Element(TextCell).Text(item.Impuestos.Traslados[it].TipoFactor ?? "");
                            // TasaOCuota is stored as a fraction and shown as a percentage, e.g.
                            // 0.160000 becomes "16%" and 0.0125 becomes "1.25%".
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].TasaOCuota * 100:#,##0.####}%");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].Importe:#,##0.00####}");
                        }
                        else
                        {
                            table.Cell().ColumnSpan(9);
                            table.Cell().ColumnSpan(2).Element(TextCell).Text(_cat.Impuesto[item.Impuestos.Traslados[it].Impuesto] ?? "");
                            table.Cell().ColumnSpan(3).Element(TextCell).Text("Trasladado");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].Base:#,##0.00####}");
                            table.Cell().ColumnSpan(4).Element(TextCell).Text(item.Impuestos.Traslados[it].TipoFactor ?? "");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].TasaOCuota * 100:#,##0.####}%");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Traslados[it].Importe:#,##0.00####}");
                        }
                    }

                    // Mostrar valores de retenciones
                    for (int it = 0; it < item.Impuestos.Retenciones.Count; it++)
                    {
                        // When the item has no transferred taxes, the first withheld row fills the
                        // leading 9 columns with pedimento and cuenta predial, printing empty text
                        // for nulls. In every other case the row begins with a blank 9-column
                        // spacer.
                        if (it == 0 && item.Impuestos.Traslados.Count == 0)
                        {
                            table.Cell().ColumnSpan(4).Element(TextCell).Text(item.InformacionAduanera.NumeroPedimento ?? "");
                            table.Cell().ColumnSpan(5).Element(TextCell).Text(item.CuentaPredial ?? "");
                            table.Cell().ColumnSpan(2).Element(TextCell).Text(_cat.Impuesto[item.Impuestos.Retenciones[it].Impuesto] ?? "");
                            table.Cell().ColumnSpan(3).Element(TextCell).Text("Retenido");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].Base:#,##0.00####}");
                            table.Cell().ColumnSpan(4).Element(TextCell).Text(item.Impuestos.Retenciones[it].TipoFactor ?? "");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].TasaOCuota * 100:#,##0.####}%");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].Importe:#,##0.00####}");
                        }
                        else
                        {
                            table.Cell().ColumnSpan(9);
                            table.Cell().ColumnSpan(2).Element(TextCell).Text(_cat.Impuesto[item.Impuestos.Retenciones[it].Impuesto] ?? "");
                            table.Cell().ColumnSpan(3).Element(TextCell).Text("Retenido");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].Base:#,##0.00####}");
                            table.Cell().ColumnSpan(4).Element(TextCell).Text(item.Impuestos.Retenciones[it].TipoFactor ?? "");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].TasaOCuota * 100:#,##0.####}%");
                            table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{item.Impuestos.Retenciones[it].Importe:#,##0.00####}");
                        }
                    }
                }
                // Each item closes with a grey bottom rule and a 5-point gap before the next
                // item's row.
                table.Cell().ColumnSpan(30).BorderColor(Colors.Grey.Darken1).BorderBottom(1);
                table.Cell().ColumnSpan(30).Height(5);
            }
            #endregion
        });
    }
    /// <summary>
    /// Footer for non-payroll documents. It shows the QR and seals as in
    /// ComposeCertificationWithoutTotalTaxes, a totals block in the 13-column right cell, and then
    /// the certification chain on a full 27-column second row.
    /// </summary>
    private void ComposeTotalTaxes(IContainer container)
    {
        container.Table(td =>
        {
            td.ColumnsDefinition(tcdd =>
            {
                for (int i = 1; i <= 27; i++)
                    tcdd.RelativeColumn();
            });

            #region QR
            td.Cell().ColumnSpan(5).ShowEntire().Column(cd =>
            {
                string text =
                    $"https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id={_cfdi.UUID}" +
                    $"&re={_cfdi.Emisor.RFC}" +
                    (!string.IsNullOrEmpty(_cfdi.Receptor.NumRegIdTrib) ? $"&nr={_cfdi.Receptor.NumRegIdTrib}" : $"&rr={_cfdi.Receptor.RFC}") +
                    $"&tt={_cfdi.Comprobante.Total:0.##}" +
                    $"&fe={_cfdi.Comprobante.Sello.Substring(_cfdi.Comprobante.Sello.Length - 8, 8)}";
                using QRCodeGenerator qrGenerator = new();
                using QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
                using PngByteQRCode pngByteQRCode = new(qrCodeData);
                byte[] qrCodeAsPngByteArr = pngByteQRCode.GetGraphic(20);
                cd.Item().Height(105).PaddingLeft(-5.5f).PaddingTop(1).Image(qrCodeAsPngByteArr).FitArea();
            });
            #endregion

            td.Cell().ColumnSpan(9).PaddingLeft(-5).Column(cd =>
            {
                cd.Item().Height(5);
                cd.Item().Text(x =>
                {
                    x.Span("Sello digital del CFDI: ").FontSize(5.2f).Bold();
                    x.Span(_cfdi.Comprobante.Sello ?? "").FontSize(5.2f);
                });
                cd.Item().Height(5);
                cd.Item().PaddingTop(-1).Text(x =>
                {
                    x.Span("Sello digital del SAT: ").FontSize(5.2f).Bold();
                    x.Span(_cfdi.Comprobante.SelloSAT ?? "").FontSize(5.2f);
                });
            });

            td.Cell().ColumnSpan(13).PaddingLeft(3).Column(cd =>
            {
                // Importe is recomputed from the concepts, while discount, subtotal, tax totals
                // and total come from the stored document values.
                decimal importe = _cfdi.Conceptos.GetSumaImportes();
                decimal descuento = _cfdi.Comprobante.Descuento;
                decimal subtotal = _cfdi.Comprobante.Subtotal;
                decimal totalImpuestosTrasladados = _cfdi.Impuestos.TotalImpuestosTrasladados;
                decimal totalImpuestosRetenidos = _cfdi.Impuestos.TotalImpuestosRetenidos;
                decimal total = _cfdi.Comprobante.Total;

                cd.Item().Height(5);

                // With a positive discount, Importe, Descuento and Subtotal are all listed; with
                // zero or a negative discount, only Subtotal is shown.
                if (descuento > 0)
                {
                    cd.Item().Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Importe: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{importe:#,##0.00####}  ");
                    });
                    cd.Item().Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Descuento: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{descuento:#,##0.00####}  ");
                    });
                    cd.Item().Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Subtotal: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{subtotal:#,##0.00####}  ");
                    });
                }
                else
                {
                    cd.Item().Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Subtotal: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{subtotal:#,##0.00####}  ");
                    });
                }
                if (_cfdi.Impuestos.Traslados.Count > 0)
                {
                    // One row for each document-level transferred tax, with its amount summed from
                    // the items for that tax code and rate. Rows whose summed amount is 0 are
                    // hidden by ShowIf.
                    foreach (var tax in _cfdi.Impuestos.Traslados)
                    {
                        var sum = _cfdi.Conceptos.GetImporteImpuesto(tax.Impuesto, tax.TasaOCuota, Imptos.Trasladados);
                        cd.Item().ShowIf(sum != 0).Row(rd =>
                        {
                            rd.RelativeItem(1).Text($"{_cat.Impuesto[tax.Impuesto]} {tax.TasaOCuota * 100:#,##0.##}%: ").Bold();
                            rd.RelativeItem(1).AlignRight().Text($"{sum:#,##0.00####}  ");
                        });
                    }
                    // The total line appears only when the declared transferred total differs from
                    // the sum of the document-level transfer amounts. For example, a declared
                    // 160.00 with entries of 100.00 and 60.00 adds no line.
                    bool differsForTraslados = totalImpuestosTrasladados != _cfdi.Impuestos.Traslados.Sum(i => i.Importe);
                    cd.Item().ShowIf(differsForTraslados).Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Total Impuestos Trasladados: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{totalImpuestosTrasladados:#,##0.00####}  ");
                    });
                }

                if (_cfdi.Impuestos.Retenciones.Count > 0)
                {
                    // Withheld rows come from the items rather than the document-level list.
                    // DistinctBy keeps one entry per (tax code, rate) pair, and each pair's
                    // amounts are then summed across all items; e.g. two items each withholding
                    // the same code at 10%, for 100 and 50, give one row of 150. Unlike transfers,
                    // these rows show even when the sum is 0.
                    var retenciones = _cfdi.Conceptos
                        .SelectMany(x => x.Impuestos.Retenciones)
                        .DistinctBy(x => (x.Impuesto, x.TasaOCuota))
                        .ToList();
                    foreach (var tax in retenciones)
                    {
                        var sum = _cfdi.Conceptos.SelectMany(x => x.Impuestos.Retenciones)
                            .Where(x => x.Impuesto == tax.Impuesto && x.TasaOCuota == tax.TasaOCuota).Sum(x => x.Importe);
                        cd.Item().Row(rd =>
                        {
                            rd.RelativeItem(1).Text($"{_cat.Impuesto[tax.Impuesto]} {tax.TasaOCuota * 100:#,##0.##}%: ").Bold();
                            rd.RelativeItem(1).AlignRight().Text($"{sum:#,##0.00####}  ");
                        });
                    }
                    // Same check as for transfers, comparing the declared withheld total against
                    // the document-level withholding list.
                    bool differsForRetenciones = totalImpuestosRetenidos != _cfdi.Impuestos.Retenciones.Sum(i => i.Importe);
                    cd.Item().ShowIf(differsForRetenciones).Row(rd =>
                    {
                        rd.RelativeItem(1).Text("Total Impuestos Retenidos: ").Bold();
                        rd.RelativeItem(1).AlignRight().Text($"{totalImpuestosRetenidos:#,##0.00####}  ");
                    });
                }

                // The stored document total is always the last line of the block.
                cd.Item().Row(rd =>
                {
                    rd.RelativeItem(1).Text("Total: ").Bold();
                    rd.RelativeItem(1).AlignRight().Text($"{total:#,##0.00####}  ");
                });
            });

            // Negative top padding pulls the full-width chain up under the totals block.
            td.Cell().ColumnSpan(27).PaddingTop(-3).Column(cd =>
            {
                cd.Item().Text(x =>
                {
                    x.Span("Cadena original del complemento de certificación digital del SAT: ")
                    .Bold().FontSize(5.2f);
                    x.Span($"||{_cfdi.Comprobante.VersionTimbreFiscalDigital}|" +
                    $"{_cfdi.UUID}|" +
                    $"{_cfdi.Comprobante.FechaTimbrado:yyyy-MM-ddTHH:mm:ss}|" +
                    $"{_cfdi.Comprobante.RfcProvCertif}" +
                    $"{(!string.IsNullOrEmpty(_cfdi.Comprobante.Leyenda) ? "|" + _cfdi.Comprobante.Leyenda : string.Empty)}" +
                    $"|{_cfdi.Comprobante.SelloCFD}|" +
                    $"{_cfdi.Comprobante.NoCertificadoSAT}||")
                    .FontSize(5.2f);
                });
            });
        });

    }
    /// <summary>
    /// Three equal columns hold the provider RFC on the left, the certification time centered and
    /// the SAT certificate number on the right. The default text size is 4.5 points, but each span
    /// sets 5.2. It runs after ComposeTotalTaxes, which does not print these three values itself.
    /// </summary>
    private void ComposeCertification(IContainer container)
    {
        container.DefaultTextStyle(x => x.FontSize(4.5f)).Table(td =>
        {
            td.ColumnsDefinition(tcdd =>
            {
                tcdd.RelativeColumn();
                tcdd.RelativeColumn();
                tcdd.RelativeColumn();
            });

            td.Cell().Column(cd =>
            {
                cd.Item().Text(c =>
                {
                    c.Span("RFC del proveedor de certificación: ").Bold().FontSize(5.2f);
                    c.Span(_cfdi.Comprobante.RfcProvCertif ?? "").FontSize(5.2f);
                });
            });
            td.Cell().Column(cd =>
            {
                cd.Item().AlignCenter().Text(d =>
                {
                    d.Span("Fecha y hora de certificación: ").Bold().FontSize(5.2f);
                    d.Span($"{_cfdi.Comprobante.FechaTimbrado:s}").FontSize(5.2f);
                });
            });
            td.Cell().Column(cd =>
            {
                cd.Item().AlignRight().Text(i =>
                {
                    i.Span("No. de serie del certificado SAT: ").Bold().FontSize(5.2f);
                    i.Span(_cfdi.Comprobante.NoCertificadoSAT ?? "").FontSize(5.2f);
                });
            });
        });
    }
    #endregion
}
