/*
 * Renders the payroll complement of one CFDI as a QuestPDF layout block. PayrollComplementTable is
 * the entry point: it stacks a title bar and then the data tables, in that order, in one column.
 * Every section reads from the same captured Cfdi and does no parsing of its own. The data
 * sections are earnings, an optional severance table, deductions, other payments and overall
 * totals, built as fixed-width grids. Three static style helpers give each cell its border and
 * alignment.
 */
namespace DraleFen.JLectorCfdi.Pdf;

using DraleFen.JLectorCfdi.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Linq;

internal class PayrollComplementComponent(Cfdi cfdi)
{
    /// <summary>
    /// Holds the document captured from the primary constructor, so each render call reads the same
    /// instance.
    /// </summary>
    private readonly Cfdi _cfdi = cfdi;

    /// <summary>
    /// Callers pass this method a container slot, and it fills that slot. The title bar is added
    /// before the data because column items are laid out top to bottom.
    /// </summary>
    public void PayrollComplementTable(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Element(PayrollComplementHeader);
            column.Item().Element(PayrollComplementData);
        });
    }

    /// <summary>
    /// Builds the title bar as a 5-point spacer, a one-cell table with the complement version, and
    /// a grey rule underneath.
    /// </summary>
    private void PayrollComplementHeader(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Height(5);

            column.Item().Table(table =>
            {
                table.ColumnsDefinition(tableColumns =>
                    tableColumns.RelativeColumn(1));

                // The fixed 14-point height sizes the bar for the 9-point bold title. Longer text
                // would need more height.
                table.Cell().Height(14).Column(column =>
                {
                    column.Item().Text($"  Complemento de Nómina           Versión: {_cfdi.ComplementoNomina.Version}").FontSize(9).Bold();
                });
            });

            column
                .Item()
                .LineHorizontal(1)
                .LineColor(Colors.Grey.Darken1);
        });
    }

    /// <summary>
    /// Used as an Element callback. Each call returns the same container chain with a thin border,
    /// the shared background colour and centred content, so the text added next lands inside that
    /// styling.
    /// </summary>
    private static IContainer HeaderCell(IContainer container)
    {
        return container
            .Border(0.2f)
            .Background(CfdiDocumentStyle.BackgroundColor)
            .AlignCenter()
            .AlignMiddle();
    }

    private static IContainer TextCell(IContainer container)
    {
        return container
            .Border(0.2f)
            .AlignCenter()
            .AlignMiddle();
    }

    /// <summary>
    /// The 3-point right padding keeps right-aligned amounts off the cell border.
    /// </summary>
    private static IContainer NumberCell(IContainer container)
    {
        return container
            .Border(0.2f)
            .PaddingRight(3)
            .AlignRight()
            .AlignMiddle();
    }

    /// <summary>
    /// Emits each section as a label row followed by a table. The earnings, deductions,
    /// other-payments and totals sections always appear. Only the severance table depends on a
    /// condition.
    /// </summary>
    private void PayrollComplementData(IContainer container)
    {
        container.Column(column =>
        {
            column.Item()
                .Row(row =>
                {
                    row.RelativeItem().Text("  Percepciones").FontSize(8).Bold();
                });

            column.Item()
                .Table(table =>
                {
                    // The relative widths sum to 22 units, so the two wide text columns each get
                    // 6/22 of the width and the key column gets 1/22.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(6);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(6);
                        columns.RelativeColumn(3);
                        columns.RelativeColumn(3);
                        columns.RelativeColumn(3);
                    });

                    // QuestPDF repeats table headers on each page, so a long list keeps its column
                    // titles after a page break.
                    table.Header(header =>
                    {
                        header.Cell().Element(HeaderCell).Text("Tipo de Percepción").Bold();
                        header.Cell().Element(HeaderCell).Text("Clave").Bold();
                        header.Cell().Element(HeaderCell).Text("Concepto").Bold();
                        header.Cell().Element(HeaderCell).Text("Importe Gravado").Bold();
                        header.Cell().Element(HeaderCell).Text("Importe Exento").Bold();
                        header.Cell().Element(HeaderCell).Text("Total").Bold();
                    });

                    // Cells are placed left to right and wrap to a new row after six cells. Each
                    // pass must therefore add exactly six cells, or later rows will shift
                    // sideways.
                    foreach (Percepcion percepcion in _cfdi.ComplementoNomina.Percepciones.ListaPercepciones)
                    {
                        table.Cell().Element(TextCell).AlignMiddle().Text(percepcion.TipoPercepcion);
                        table.Cell().Element(TextCell).AlignMiddle().Text(percepcion.Clave);
                        table.Cell().Element(TextCell).AlignMiddle().Text(percepcion.Concepto);
                        // The format "#,##0.00####" groups thousands and shows at least two and at
                        // most six decimals. For example, 1234.5 prints as "1,234.50" and
                        // 0.1234567 prints as "0.123457". The separators follow the current
                        // culture.
                        table.Cell().Element(NumberCell).AlignMiddle().Text($"{percepcion.ImporteGravado:#,##0.00####}");
                        table.Cell().Element(NumberCell).AlignMiddle().Text($"{percepcion.ImporteExento:#,##0.00####}");
                        // The row total is computed here as taxed plus exempt, not read from the
                        // data. For example, 1,000.00 taxed and 250.50 exempt prints 1,250.50.
                        table.Cell().Element(NumberCell).AlignMiddle().Text($"{percepcion.ImporteGravado + percepcion.ImporteExento:#,##0.00####}");
                    }

                    // The totals row only appears when the complement's total earnings are
                    // positive. A zero or negative total leaves the table with only its item rows.
                    if (_cfdi.ComplementoNomina.TotalPercepciones > 0)
                    {
                        // The empty spanned cell fills the first three columns, so the three
                        // totals line up under the taxed, exempt and total columns (3 + 1 + 1 + 1
                        // = 6).
                        table.Cell().ColumnSpan(3).Element(HeaderCell);
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.TotalGravado:#,##0.00####}").Bold();
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.TotalExento:#,##0.00####}").Bold();
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.TotalPercepciones:#,##0.00####}").Bold();
                    }
                });

            // This is an exact, case-sensitive string match on the receiver's regime type. Any
            // other spelling or accent form skips the severance section entirely.
            if (_cfdi.Receptor.TipoRegimen == "Indemnización o Separación")
            {
                column.Item()
                    .Row(row =>
                    {
                        row.RelativeItem().Text("  Separación indemnización").FontSize(8).Bold();
                    });

                column.Item()
                    .Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                            columns.RelativeColumn(1);
                        });

                        table.Header(header =>
                        {
                            header.Cell().Element(HeaderCell).Text("No. Años Servicio").Bold();
                            header.Cell().Element(HeaderCell).Text("Último Sueldo Mensual").Bold();
                            header.Cell().Element(HeaderCell).Text("Ingreso Acumulable").Bold();
                            header.Cell().Element(HeaderCell).Text("Ingreso No Acumulable").Bold();
                            header.Cell().Element(HeaderCell).Text("Total Pagado").Bold();
                        });

                        // Years of service use "#,##0", so they print with thousands grouping and
                        // no decimals.
                        table.Cell().Element(TextCell).Text($"{_cfdi.ComplementoNomina.Percepciones.SeparacionIndemnizacion.NumAñosServicio:#,##0}");

                        table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.SeparacionIndemnizacion.UltimoSueldoMensOrd:#,##0.00####}");

                        table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.SeparacionIndemnizacion.IngresoAcumulable:#,##0.00####}");

                        table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.SeparacionIndemnizacion.IngresoNoAcumulable:#,##0.00####}");

                        table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Percepciones.SeparacionIndemnizacion.TotalPagado:#,##0.00####}");
                    });
            }

            column.Item()
                .Row(row =>
                {
                    row.RelativeItem().Text("  Deducciones").FontSize(8).Bold();
                });

            column.Item()
                .Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // The four columns use a 9:1:9:3 ratio of 22 units.
                        columns.RelativeColumn(9);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(9);
                        columns.RelativeColumn(3);
                    });

                    table.Header(header =>
                    {
                        header.Cell().Element(HeaderCell).Text("Tipo de Deducción").Bold();
                        header.Cell().Element(HeaderCell).Text("Clave").Bold();
                        header.Cell().Element(HeaderCell).Text("Concepto").Bold();
                        header.Cell().Element(HeaderCell).Text("Importe").Bold();
                    });

                    foreach (Deduccion deduccion in _cfdi.ComplementoNomina.Deducciones.ListaDeducciones)
                    {
                        table.Cell().Element(TextCell).AlignMiddle().Text(deduccion.TipoDeduccion);
                        table.Cell().Element(TextCell).AlignMiddle().Text(deduccion.Clave);
                        table.Cell().Element(TextCell).AlignMiddle().Text(deduccion.Concepto);
                        table.Cell().Element(NumberCell).AlignMiddle().Text($"{deduccion.Importe:#,##0.00####}");
                    }

                    // Each summary row in this table needs four cells: a two-column blank, a label
                    // and the amount. Each row is added only when its total is positive.
                    if (_cfdi.ComplementoNomina.Deducciones.TotalOtrasDeducciones > 0)
                    {
                        table.Cell().ColumnSpan(2).Element(HeaderCell);
                        // This label cell repeats the HeaderCell styling inline instead of calling
                        // the helper, because it needs text in the cell.
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Border(0.2f).AlignCenter().AlignMiddle().Text("Total Otras Deducciones").Bold();
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Deducciones.TotalOtrasDeducciones:#,##0.00####}").Bold();
                    }

                    if (_cfdi.ComplementoNomina.Deducciones.TotalImpuestosRetenidos > 0)
                    {
                        table.Cell().ColumnSpan(2).Element(HeaderCell);
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Border(0.2f).AlignCenter().AlignMiddle().Text("Total Impuestos Retenidos").Bold();
                        table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.Deducciones.TotalImpuestosRetenidos:#,##0.00####}").Bold();
                    }
                });

            column.Item()
                .Row(row =>
                {
                    row.RelativeItem().Text("  Otros Pagos").FontSize(8).Bold();
                });

            column.Item()
                .Table(table =>
                {
                    // This uses the same 9:1:9:3 layout as deductions, so the two tables' columns
                    // line up vertically.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(9);
                        columns.RelativeColumn(1);
                        columns.RelativeColumn(9);
                        columns.RelativeColumn(3);
                    });

                    table.Header(header =>
                    {
                        header.Cell().Element(HeaderCell).Text("Tipo Otro Pago").Bold();
                        header.Cell().Element(HeaderCell).Text("Clave").Bold();
                        header.Cell().Element(HeaderCell).Text("Concepto").Bold();
                        header.Cell().Element(HeaderCell).Text("Importe").Bold();
                    });

                    // The loop iterates the complement's other-payments collection directly, not a
                    // wrapper object as the earnings and deductions loops do.
                    foreach (OtroPago otroPago in _cfdi.ComplementoNomina.OtrosPagos)
                    {
                        table.Cell().Element(TextCell).AlignMiddle().Text(otroPago.TipoOtroPago);
                        table.Cell().Element(TextCell).AlignMiddle().Text(otroPago.Clave);
                        table.Cell().Element(TextCell).AlignMiddle().Text(otroPago.Concepto);
                        table.Cell().Element(NumberCell).AlignMiddle().Text($"{otroPago.Importe:#,##0.00####}");
                    }

                    // Unlike the other summaries, this row is added unconditionally, so it shows
                    // even when there are no other payments.
                    table.Cell().ColumnSpan(2).Element(HeaderCell);
                    table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Border(0.2f).AlignCenter().AlignMiddle().Text("Total Subsidio Causado").Bold();

                    // This sums the caused subsidy across every other-payment entry. An empty
                    // collection sums to zero and prints "0.00".
                    table.Cell().Background(CfdiDocumentStyle.BackgroundColor).Element(NumberCell).Text($"{_cfdi.ComplementoNomina.OtrosPagos.Sum(otroPago => otroPago.SubsidioAlEmpleo.SubsidioCausado):#,##0.00####}").Bold();

                });

            column.Item()
                .Row(row =>
                {
                    row.RelativeItem().Text("  Totales Nómina").FontSize(8).Bold();
                });

            column.Item()
                .Table(table =>
                {
                    // Four equal columns hold one row of summary figures.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(5);
                        columns.RelativeColumn(5);
                        columns.RelativeColumn(5);
                        columns.RelativeColumn(5);
                    });

                    table.Header(header =>
                    {
                        header.Cell().Element(HeaderCell).Text("Total Percepciones").Bold();
                        header.Cell().Element(HeaderCell).Text("Total Otros Pagos").Bold();
                        header.Cell().Element(HeaderCell).Text("Total Deducciones").Bold();
                        header.Cell().Element(HeaderCell).Text("Importe Neto").Bold();
                    });

                    table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.TotalPercepciones:#,##0.00####}");
                    table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.TotalOtrosPagos:#,##0.00####}");
                    table.Cell().Element(NumberCell).Text($"{_cfdi.ComplementoNomina.TotalDeducciones:#,##0.00####}");
                    // The net amount is the voucher's own total, not the earnings plus other
                    // payments minus deductions shown beside it. If the stored values disagree,
                    // the printed figures will not reconcile.
                    table.Cell().Element(NumberCell).Text($"{_cfdi.Comprobante.Total:#,##0.00####}");
                });
        });
    }
}
