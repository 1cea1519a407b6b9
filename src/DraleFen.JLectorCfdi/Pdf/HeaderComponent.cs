/*
 * Lays out the header block of a CFDI PDF with QuestPDF, reading every value from one Cfdi object.
 * Compose stacks labelled sections in a single column: issuer, then recipient, then for payroll
 * receipts a general-data section. Each section is a two-column table of bold-label/value cells
 * drawn by one private builder method. The builder is picked by comparing
 * Comprobante.TipoComprobante with "Nómina", which is done three times. Missing text values print
 * as blank after their label, and numbers use a shared two-to-six-decimal format.
 */
using DraleFen.JLectorCfdi.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DraleFen.JLectorCfdi.Pdf;

/// <summary>
/// Holds one Cfdi for its whole life. QuestPDF calls Compose through IComponent, and every private
/// method reads only from that same Cfdi, so the header shows a single document's data.
/// </summary>
internal class HeaderComponent(Cfdi cfdi) : IComponent
{
    /// <summary>
    /// Copies the primary-constructor parameter into a readonly field so no method can swap the
    /// Cfdi mid-render. The constructor does no null check, so a null Cfdi fails only when Compose
    /// first reads from it.
    /// </summary>
    private readonly Cfdi _cfdi = cfdi;

    /// <summary>
    /// Each section has the same shape: a 14-point-high bold title, a one-point grey rule, a
    /// one-point spacer, then the section's table. Items render top to bottom in the order they are
    /// added, so moving a block reorders the printed header.
    /// </summary>
    public void Compose(IContainer container)
    {
        container.Column(columnDescriptor =>
        {

            // The fixed height of 14 keeps every section title the same size, whatever the font
            // does.
            columnDescriptor.Item().Height(14).Text($"Emisor:").FontSize(9).Bold();
            columnDescriptor.Item().LineHorizontal(1).LineColor(Colors.Grey.Darken1);
            columnDescriptor.Item().Height(1);

            // The comparison is exact and ordinal, so case and the accent must match. A value such
            // as "nomina" or "NÓMINA" falls through to the generic layout.
            if (_cfdi.Comprobante.TipoComprobante == "Nómina")
                columnDescriptor.Item().Element(EmisorNominaHeader);
            else
                columnDescriptor.Item().Element(EmisorHeader);

            // A three-point gap separates the issuer table from the recipient title. The
            // payroll-only section at the end adds the same gap before its title.
            columnDescriptor.Item().Height(3);

            columnDescriptor.Item().Height(14).Text($"Receptor:").FontSize(9).Bold();
            columnDescriptor.Item().LineHorizontal(1).LineColor(Colors.Grey.Darken1);
            columnDescriptor.Item().Height(1);

            if (_cfdi.Comprobante.TipoComprobante == "Nómina")
                columnDescriptor.Item().Element(ReceptorNominaHeader);
            else
                columnDescriptor.Item().Element(ReceptorHeader);

            // Same test as the two above. A payroll receipt therefore gets both payroll tables
            // plus this extra section, and any other type gets exactly two sections.
            if (_cfdi.Comprobante.TipoComprobante == "Nómina")
            {
                columnDescriptor.Item().Height(3);
                columnDescriptor.Item().Height(14).Text($"Datos Generales:").FontSize(9).Bold();
                columnDescriptor.Item().LineHorizontal(1).LineColor(Colors.Grey.Darken1);
                columnDescriptor.Item().Height(1);
                columnDescriptor.Item().Element(OverallDataHeader);
            }
        });
    }

    /// <summary>
    /// Builds the payroll "Datos Generales" table. It mixes nómina-complement dates and days with
    /// payment, currency and version fields from Comprobante and UsoCFDI from Receptor. The generic
    /// layout shows these inside ReceptorHeader instead.
    /// </summary>
    private void OverallDataHeader(IContainer container)
    {
        container.Table(td =>
        {
            // Two relative columns of weight one split the width evenly. Cells fill left to right
            // and wrap to a new row after every second cell, so the order of the Cell calls sets
            // the grid position of each field.
            td.ColumnsDefinition(cd =>
            {
                cd.RelativeColumn();
                cd.RelativeColumn();
            });

            td.Cell().Text(text =>
                {
                    text.Span("Tipo nómina: ").Bold();
                    text.Span(_cfdi.ComplementoNomina.TipoNomina ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("No. de días pagados: ").Bold();
                    // "#,##0.00####" adds group separators and shows at least two and at most six
                    // decimals, rounding beyond that. For example, 15 prints "15.00" and
                    // 1234.5678901 prints "1,234.567890" under a culture that uses comma grouping.
                    // Interpolation uses the current culture's separators.
                    text.Span($"{_cfdi.ComplementoNomina.NumDiasPagados:#,##0.00####}");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Fecha inicial de pago: ").Bold();
                    text.Span(_cfdi.ComplementoNomina.FechaInicialPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Fecha final de pago: ").Bold();
                    text.Span(_cfdi.ComplementoNomina.FechaFinalPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Fecha pago: ").Bold();
                    text.Span(_cfdi.ComplementoNomina.FechaPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Uso CFDI: ").Bold();
                    text.Span(_cfdi.Receptor.UsoCFDI ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Forma de pago: ").Bold();
                    text.Span(_cfdi.Comprobante.FormaPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Método de pago: ").Bold();
                    text.Span(_cfdi.Comprobante.MetodoPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Moneda: ").Bold();
                    text.Span(_cfdi.Comprobante.Moneda ?? "");
                    text.Span(",  Tipo de cambio: ").Bold();
                    // Label and value share one cell, so currency and exchange rate always sit
                    // together. The rate uses the same format, so a rate of 1 prints as "1.00".
                    text.Span($"{_cfdi.Comprobante.TipoCambio:#,##0.00####}");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Versión: ").Bold();
                    text.Span(_cfdi.Comprobante.Version ?? "");
                });

            // Entro en este IF sólo si hay algún dato de Banco, ya sea nombre o cuenta bancaria
            if (!string.IsNullOrEmpty(_cfdi.Receptor.Banco) || !string.IsNullOrEmpty(_cfdi.Receptor.CuentaBancaria))
            {
                // Nine cells come before this block, so Versión sits alone in the left column.
                // Banco then fills the right column of that row, and Cuenta Bancaria starts a new
                // row. Both cells are added together when either value is present, and the missing
                // one shows blank.
                td.Cell().Text(text =>
                    {
                        text.Span("Banco: ").Bold();
                        text.Span(_cfdi.Receptor.Banco ?? "");
                    });

                td.Cell().Text(text =>
                    {
                        text.Span("Cuenta Bancaria: ").Bold();
                        text.Span(_cfdi.Receptor.CuentaBancaria ?? "");
                    });
            }
        });
    }

    /// <summary>
    /// Issuer table for payroll receipts. It puts employer registration, CURP and the optional SNCF
    /// entity rows alongside the fields EmisorHeader also shows, in a different order. The four
    /// cells before Nombre fill exactly two rows, so the spanning Nombre cell starts on a fresh
    /// row.
    /// </summary>
    private void EmisorNominaHeader(IContainer container)
    {
        container.Table(td =>
        {
            td.ColumnsDefinition(cd =>
            {
                cd.RelativeColumn();
                cd.RelativeColumn();
            });

            // Procesa Registro Patronal. Si no existe, lo menciona vacío
            td.Cell().Text(text =>
                {
                    text.Span("Registro patronal: ").Bold();
                    text.Span(_cfdi.Emisor.RegistroPatronal ?? "");
                });

            // Procesa el código postal del emisor y la fecha de CFDI
            td.Cell().Text(text =>
                {
                    text.Span("Código postal y fecha: ").Bold();
                    // With the "s" specifier, Fecha prints in sortable form, with a "T" between
                    // date and time and a two-digit hour. LugarExpedicion has no ?? fallback, but
                    // interpolating a null string yields an empty string, so the cell then starts
                    // with ", ".
                    text.Span($"{_cfdi.Comprobante.LugarExpedicion}, {_cfdi.Comprobante.Fecha:s}");
                });

            td.Cell().Text(text =>
            {
                text.Span("RFC: ").Bold();
                text.Span(_cfdi.Emisor.RFC ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("UUID: ").Bold();
                text.Span(_cfdi.UUID ?? "");
            });

            // ColumnSpan(2) makes this cell occupy a whole row, so Nombre gets the full width for
            // long names.
            td.Cell().ColumnSpan(2).Text(text =>
            {
                text.Span("Nombre: ").Bold();
                text.Span(_cfdi.Emisor.Nombre ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("CURP: ").Bold();
                text.Span(_cfdi.Emisor.Curp ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Régimen: ").Bold();
                text.Span(_cfdi.Emisor.RegimenFiscal ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Serie: ").Bold();
                text.Span(_cfdi.Comprobante.Serie ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Folio: ").Bold();
                text.Span(_cfdi.Comprobante.Folio ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Nº. de serie del CSD: ").Bold();
                text.Span(_cfdi.Comprobante.NoCertificado ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Tipo de comprobante: ").Bold();
                text.Span(_cfdi.Comprobante.TipoComprobante ?? "");
            });

            // The test is inequality with string.Empty, so the two rows appear for any value
            // except exactly "", including null or whitespace. In that case the ?? below prints
            // the origin as blank. The six cells before this fill three full rows, so the pair
            // lands on its own row.
            if (_cfdi.Emisor.EntidadSNCF.OrigenRecurso != string.Empty)
            {
                td.Cell().Text(text =>
                {
                    text.Span("EntidadSNCF Origen Recurso: ").Bold();
                    text.Span(_cfdi.Emisor.EntidadSNCF.OrigenRecurso ?? "");
                });

                td.Cell().Text(text =>
                {
                    text.Span("EntidadSNCF Monto Recurso Propio: ").Bold();
                    // Same six-decimal-maximum format as the other amounts. A value of zero prints
                    // "0.00".
                    text.Span($"{_cfdi.Emisor.EntidadSNCF.MontoRecursoPropio:#,##0.00####}");
                });
            }
        });
    }

    /// <summary>
    /// Issuer table for non-payroll receipts. RFC and place/date fill the first row, Nombre spans
    /// the second, and the remaining six cells fill three rows.
    /// </summary>
    private void EmisorHeader(IContainer container)
    {
        container.Table(td =>
        {
            td.ColumnsDefinition(cd =>
            {
                cd.RelativeColumn();
                cd.RelativeColumn();
            });

            td.Cell().Text(text =>
            {
                text.Span("RFC: ").Bold();
                text.Span(_cfdi.Emisor.RFC ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Código postal y fecha: ").Bold();
                // This custom format separates date and time with a space and uses "H", so hours
                // before ten show one digit (9:05:00). The payroll header's "s" format shows them
                // as 09:05:00 with a "T".
                text.Span($"{_cfdi.Comprobante.LugarExpedicion}, {_cfdi.Comprobante.Fecha:yyyy-MM-dd H:mm:ss}");
            });

            // Two cells precede this one, so the row is complete and the spanning Nombre cell
            // begins on a new row as the grid expects.
            td.Cell().ColumnSpan(2).Text(text =>
            {
                text.Span("Nombre: ").Bold();
                text.Span(_cfdi.Emisor.Nombre ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Régimen: ").Bold();
                text.Span(_cfdi.Emisor.RegimenFiscal ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("UUID: ").Bold();
                text.Span(_cfdi.UUID ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Serie: ").Bold();
                text.Span(_cfdi.Comprobante.Serie ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Folio: ").Bold();
                text.Span(_cfdi.Comprobante.Folio ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Nº. de serie del CSD: ").Bold();
                text.Span(_cfdi.Comprobante.NoCertificado ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Tipo de comprobante: ").Bold();
                text.Span(_cfdi.Comprobante.TipoComprobante ?? "");
            });
        });
    }

    /// <summary>
    /// Recipient table for payroll receipts, showing employee identification and employment terms
    /// from Receptor. Four cells, the spanning Nombre, then fourteen cells give seven full rows
    /// with no leftover half-row.
    /// </summary>
    private void ReceptorNominaHeader(IContainer container)
    {
        container.Table(td =>
        {
            td.ColumnsDefinition(cd =>
            {
                cd.RelativeColumn();
                cd.RelativeColumn();
            });

            td.Cell().Text(text =>
                {
                    text.Span("No. de seguridad social: ").Bold();
                    text.Span(_cfdi.Receptor.NumSeguridadSocial ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Código postal: ").Bold();
                    text.Span(_cfdi.Receptor.DomicilioFiscalReceptor ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("RFC: ").Bold();
                    text.Span(_cfdi.Receptor.RFC ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("No. Empleado: ").Bold();
                    text.Span(_cfdi.Receptor.NumEmpleado ?? "");
                });

            // Placed after an even number of cells so the full-width name starts cleanly on its
            // own row.
            td.Cell().ColumnSpan(2).Text(text =>
            {
                text.Span("Nombre: ").Bold();
                text.Span(_cfdi.Receptor.Nombre ?? "");
            });

            td.Cell().Text(text =>
                {
                    text.Span("CURP: ").Bold();
                    text.Span(_cfdi.Receptor.Curp ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Departamento: ").Bold();
                    text.Span(_cfdi.Receptor.Departamento ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Puesto: ").Bold();
                    text.Span(_cfdi.Receptor.Puesto ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Riesgo de puesto: ").Bold();
                    text.Span(_cfdi.Receptor.RiesgoPuesto ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Tipo de jornada: ").Bold();
                    text.Span(_cfdi.Receptor.TipoJornada ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Régimen de contratación: ").Bold();
                    text.Span(_cfdi.Receptor.TipoRegimen ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Tipo de contrato: ").Bold();
                    text.Span(_cfdi.Receptor.TipoContrato ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Fecha de inicio relación laboral: ").Bold();
                    text.Span(_cfdi.Receptor.FechaInicioRelLaboral ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Antigüedad: ").Bold();
                    text.Span(_cfdi.Receptor.Antiguedad ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Periodicidad de pago: ").Bold();
                    text.Span(_cfdi.Receptor.PeriodicidadPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Clave de entidad federativa: ").Bold();
                    text.Span(_cfdi.Receptor.ClaveEntFed ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Salario diario: ").Bold();
                    // Salary amounts use the same two-to-six-decimal format. The label reads
                    // "Salario diario", but the value shown is SalarioDiarioIntegrado.
                    text.Span($"{_cfdi.Receptor.SalarioDiarioIntegrado:#,##0.00####}");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Sindicalizado: ").Bold();
                    text.Span(_cfdi.Receptor.Sindicalizado ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Salario base: ").Bold();
                    text.Span($"{_cfdi.Receptor.SalarioBaseCotApor:#,##0.00####}");
                });
        });
    }

    /// <summary>
    /// Recipient table for non-payroll receipts. It also carries payment method, currency, version
    /// and export fields, which for payroll receipts appear in OverallDataHeader instead.
    /// </summary>
    private void ReceptorHeader(IContainer container)
    {
        container.Table(td =>
        {
            td.ColumnsDefinition(cd =>
            {
                cd.RelativeColumn();
                cd.RelativeColumn();
            });

            td.Cell().Text(text =>
            {
                text.Span("RFC: ").Bold();
                text.Span(_cfdi.Receptor.RFC ?? "");
            });

            td.Cell().Text(text =>
                {
                    text.Span("Uso CFDI: ").Bold();
                    text.Span(_cfdi.Receptor.UsoCFDI ?? "");
                });

            td.Cell().ColumnSpan(2).Text(text =>
            {
                text.Span("Nombre: ").Bold();
                text.Span(_cfdi.Receptor.Nombre ?? "");
            });

            td.Cell().Text(text =>
            {
                text.Span("Régimen: ").Bold();
                text.Span(_cfdi.Receptor.RegimenFiscalReceptor ?? "");
            });

            td.Cell().Text(text =>
                {
                    text.Span("Código postal: ").Bold();
                    text.Span(_cfdi.Receptor.DomicilioFiscalReceptor ?? "");
                });

            // Only ResidenciaFiscal decides whether the foreign-residence pair is shown.
            // Whitespace-only values count as absent, and NumRegIdTrib is then hidden even if it
            // has a value. The pair fills one full row, so the cells after it keep their column
            // positions.
            if (!string.IsNullOrWhiteSpace(_cfdi.Receptor.ResidenciaFiscal))
            {
                td.Cell().Text(text =>
                    {
                        text.Span("Residencia fiscal receptor: ").Bold();
                        text.Span(_cfdi.Receptor.ResidenciaFiscal ?? "");
                    });

                td.Cell().Text(text =>
                    {
                        text.Span("Número de registro de identidad fiscal: ").Bold();
                        text.Span(_cfdi.Receptor.NumRegIdTrib ?? "");
                    });
            }

            td.Cell().Text(text =>
                {
                    text.Span("Forma de pago: ").Bold();
                    text.Span(_cfdi.Comprobante.FormaPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Método de pago: ").Bold();
                    text.Span(_cfdi.Comprobante.MetodoPago ?? "");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Moneda: ").Bold();
                    text.Span(_cfdi.Comprobante.Moneda ?? "");
                    text.Span(",  Tipo de cambio: ").Bold();
                    text.Span($"{_cfdi.Comprobante.TipoCambio:#,##0.00####}");
                });

            td.Cell().Text(text =>
                {
                    text.Span("Versión: ").Bold();
                    text.Span(_cfdi.Comprobante.Version ?? "");
                    text.Span(",  Exportación: ").Bold();
                    text.Span(_cfdi.Comprobante.Exportacion ?? "");
                });

            // All the cells before this pair up into full rows, so when present this single cell
            // sits in the left column of a last row, with the right column empty.
            if (!string.IsNullOrWhiteSpace(_cfdi.Comprobante.CondicionesDePago))
            {
                td.Cell().Text(text =>
                    {
                        text.Span("Condiciones de pago: ").Bold();
                        text.Span(_cfdi.Comprobante.CondicionesDePago ?? "");
                    });
            }
        });
    }
}
