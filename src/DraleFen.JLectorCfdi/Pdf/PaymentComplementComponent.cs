/*
 * Renders the payment complement of a CFDI as PDF content with QuestPDF. ComposePaymentsTable
 * writes a title line with the complement version and the payment count, then loops over the
 * payments. For each payment it stores the current Pago in the _payment field and hands a
 * container to ComposePaymentsTableElements, which reads that field to build one 30-column table.
 * Each table holds the payment data, the bank details, an optional tax summary, and the related
 * documents with their own taxes. The three static cell helpers give every cell a shared border
 * and alignment.
 */
using DraleFen.JLectorCfdi.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace DraleFen.JLectorCfdi.Pdf;

public class PaymentComplementComponent
{
	/// <summary>
	/// The CFDI passed to the constructor; ComposePaymentsTable reads its ComplementoPagos.
	/// </summary>
	private readonly Cfdi _cfdi;
	/// <summary>
	/// Hand-off slot between the loop in ComposePaymentsTable and ComposePaymentsTableElements,
	/// which takes no payment argument and reads this field instead.
	/// </summary>
	private Pago _payment;
	/// <summary>
	/// Running payment number shown in the "#" column. It lives on the instance and is never reset
	/// here, so numbering continues if one instance composes the table more than once.
	/// </summary>
	private int _paymentCount;
	private readonly static CatalogoCfdi _cat = new();

	/// <summary>
	/// Style for label cells: thin border, shaded background, content centred both ways. It is
	/// applied through Element(HeaderCell).
	/// </summary>
	private static IContainer HeaderCell(IContainer container)
	{
		return container
			.Border(0.2f)
			.Background(CfdiDocumentStyle.BackgroundColor)
			.AlignCenter()
			.AlignMiddle();
	}

	/// <summary>
	/// Style for text values: the same border and centring as HeaderCell, without the background.
	/// </summary>
	private static IContainer TextCell(IContainer container)
	{
		return container
			.Border(0.2f)
			.AlignCenter()
			.AlignMiddle();
	}

	/// <summary>
	/// Style for amounts: right-aligned, with 3pt of right padding so digits do not touch the
	/// border.
	/// </summary>
	private static IContainer NumberCell(IContainer container)
	{
		return container
			.Border(0.2f)
			.PaddingRight(3f)
			.AlignRight()
			.AlignMiddle();
	}

	public PaymentComplementComponent(Cfdi cfdi)
	{
		_cfdi = cfdi;
	}

	public void ComposePaymentsTable(IContainer container)
	{
		container.Column(column =>
		{
			column.Item().Column(handler =>
			{
				// Fixed-height title row; the payment count uses "#,##0", so 1500 payments prints
				// as "1,500".
				handler.Item().Height(12)
					.Text($"  Complemento de Pagos           Versión: {_cfdi.ComplementoPagos.Version}           Cantidad de Pagos:   {_cfdi.ComplementoPagos.Pagos.Count:#,##0}")
					.Bold();

				handler.Item()
					.LineHorizontal(1)
					.LineColor(Colors.Grey.Darken1);

				// Empty padded item that leaves a 5pt gap before the first payment table.
				handler.Item().PaddingTop(5);
			});

			for (int i = 0; i < _cfdi.ComplementoPagos.Pagos.Count; i++)
			{
				// This must be assigned before Element is called below, because
				// ComposePaymentsTableElements reads _payment rather than taking it as a
				// parameter.
				_payment = _cfdi.ComplementoPagos.Pagos[i];

				// Payment Separator
				if (i > 0)
				{
					// Separators go only between payments, never above the first one.
					column.Item().PaddingTop(6).PaddingBottom(5)
						.LineHorizontal(1)
						.LineColor(Colors.Grey.Darken3);
				}

				column.Item().Element(ComposePaymentsTableElements);
			}
		});
	}

	private void ComposePaymentsTableElements(IContainer container)
	{
		// A null entry in Pagos draws no table, but any separator for it has already been added.
		if (_payment == null)
			return;

		container.Table(table =>
		{
			table.ColumnsDefinition(columns =>
			{
				// Every row below is laid out on this 30-column grid, and the spans in each row
				// add up to 30 (for example 1+6+10+2+4+7). If a span changes without a matching
				// change elsewhere in the row, later cells shift into the next row.
				for (var i = 0; i < 30; i++)
				{
					columns.RelativeColumn();
				}
			});

			// These labels go in the table's header section, which QuestPDF repeats when a table
			// breaks across pages.
			table.Header(header =>
			{
				header.Cell().ColumnSpan(1).Element(HeaderCell).Text("#").Bold();
				header.Cell().ColumnSpan(6).Element(HeaderCell).Text("Fecha Pago").Bold();
				header.Cell().ColumnSpan(10).Element(HeaderCell).Text("Forma de Pago").Bold();
				header.Cell().ColumnSpan(2).Element(HeaderCell).Text("Moneda").Bold();
				header.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tipo Cambio").Bold();
				header.Cell().ColumnSpan(7).Element(HeaderCell).Text("Monto").Bold();
			});

			// The counter is incremented inside the interpolation, so the first payment shows 1.
			table.Cell().ColumnSpan(1).Element(TextCell).Text($"{_paymentCount += 1:#,##0}").Bold();
			table.Cell().ColumnSpan(6).Element(TextCell).Text($"{_payment.FechaPago:yyyy-MM-dd H:mm:ss}");
			table.Cell().ColumnSpan(10).Element(TextCell).Text($"{_payment.FormaDePagoP}");
			table.Cell().ColumnSpan(2).Element(TextCell).Text($"{_payment.MonedaP}");
			// "#,##0.00####" always shows two decimals and at most six: 1234.5 prints "1,234.50"
			// and 0.1234567 prints "0.123457".
			table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{_payment.TipoCambioP:#,##0.00####}");
			table.Cell().ColumnSpan(7).Element(NumberCell).Text($"{_payment.Monto:#,##0.00####}");

			// A blank one-column cell indents the bank-detail rows under the "#" column.
			table.Cell().ColumnSpan(1);
			table.Cell().ColumnSpan(5).Element(HeaderCell).Text("Número de Operación");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("RFC Emisor Cta. Ord.");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Nom. Banco Ord. Ext.");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Cta. Ordenante");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("RFC Emisor Cta. Ben.");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Cta. Beneficiario");
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tipo Cad. Pago");
			
			table.Cell().ColumnSpan(1);
			table.Cell().ColumnSpan(5).Element(TextCell).Text(_payment.NumOperacion);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.RfcEmisorCtaOrd);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.NomBancoOrdExt);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.CtaOrdenante);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.RfcEmisorCtaBen);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.CtaBeneficiario);
			table.Cell().ColumnSpan(4).Element(TextCell).Text(_payment.TipoCadPago);

			// The tax summary is drawn only when the payment has at least one transferred or
			// withheld tax.
			if (_payment.ImpuestosP.TrasladosP.Count > 0 || _payment.ImpuestosP.RetencionesP.Count > 0)
			{
				// A blank nine-column cell indents the summary so it is right-aligned under the
				// payment rows.
				table.Cell().ColumnSpan(9);
				table.Cell().ColumnSpan(21).Element(HeaderCell).Text("Resumen de Impuestos").Bold();

				table.Cell().ColumnSpan(9);
				table.Cell().ColumnSpan(2).Element(HeaderCell).Text("Impuesto");
				table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Tipo");
				table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Base");
				table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tipo Factor");
				table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tasa o Cuota");
				table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Importe");

				foreach (var concept in _payment.ImpuestosP.TrasladosP)
				{
					table.Cell().ColumnSpan(9);
					table.Cell().ColumnSpan(2).Element(TextCell).Text(concept.ImpuestoP);
					table.Cell().ColumnSpan(3).Element(TextCell).Text("Trasladado");
					table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.BaseP:#,##0.00####}");
					table.Cell().ColumnSpan(4).Element(TextCell).Text(concept.TipoFactorP);
					// The rate is stored as a fraction and printed as a percentage with up to four
					// decimals: 0.16 gives "16%" and 0.106667 gives "10.6667%".
					table.Cell().ColumnSpan(4).Element(TextCell).Text($"{concept.TasaOCuotaP * 100:#,##0.####}%");
					table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.ImporteP:#,##0.00####}");
				}

				foreach (var concept in _payment.ImpuestosP.RetencionesP)
				{
					table.Cell().ColumnSpan(9);
					table.Cell().ColumnSpan(2).Element(TextCell).Text(concept.ImpuestoP);
					table.Cell().ColumnSpan(3).Element(TextCell).Text("Retenido");
					// Withheld taxes at payment level show no base, factor or rate, but these
					// empty cells still have to be placed so the amount lands in the Importe
					// column.
					table.Cell().ColumnSpan(4).Element(NumberCell);
					table.Cell().ColumnSpan(4).Element(TextCell);
					table.Cell().ColumnSpan(4).Element(TextCell);
					table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.ImporteP:#,##0.00####}");
				}
			}

			// The heading uses the plural only for more than one related document; zero or one
			// gives the singular form.
			if (_payment.DocumentosRelacionados.Count > 1)
			{
				table.Cell().ColumnSpan(1);
				table.Cell().ColumnSpan(29).Element(HeaderCell).Text("Documentos Relacionados").Bold();
			}
			else
			{
				table.Cell().ColumnSpan(1);
				table.Cell().ColumnSpan(29).Element(HeaderCell).Text("Documento Relacionado").Bold();
			}

			// Local counter for the related documents, so their numbering restarts at 1 for each
			// payment.
			var index = 0;

			table.Cell().ColumnSpan(1);
			table.Cell().ColumnSpan(1).Element(HeaderCell).Text("#").Bold();
			table.Cell().ColumnSpan(8).Element(HeaderCell).Text("UUID").Bold();
			table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Serie").Bold();
			table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Folio").Bold();
			table.Cell().ColumnSpan(2).Element(HeaderCell).Text("Parcialidad").Bold();
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Saldo Anterior").Bold();
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Pagado").Bold();
			table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Saldo Insoluto").Bold();

			foreach (var reference in _payment.DocumentosRelacionados)
			{
				table.Cell().ColumnSpan(1);
				table.Cell().ColumnSpan(1).Element(TextCell).Text($"{index += 1:#,##0}");
				table.Cell().ColumnSpan(8).Element(TextCell).Text($"{reference.IdDocumento}");
				table.Cell().ColumnSpan(3).Element(TextCell).Text($"{reference.Serie}");
				table.Cell().ColumnSpan(3).Element(TextCell).Text($"{reference.Folio}");
				table.Cell().ColumnSpan(2).Element(TextCell).Text($"{reference.NumParcialidad:#,##0}");
				table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{reference.ImpSaldoAnt:#,##0.00####}");
				table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{reference.ImpPagado:#,##0.00####}");
				table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{reference.ImpSaldoInsoluto:#,##0.00####}");

				// The per-document tax block appears only when that document has transferred or
				// withheld taxes. It repeats its own column labels under each document's row.
				if (reference.ImpuestosDR.TrasladosDR.Count > 0 || reference.ImpuestosDR.RetencionesDR.Count > 0)
				{
					table.Cell().ColumnSpan(9);
					table.Cell().ColumnSpan(2).Element(HeaderCell).Text("Impuesto");
					table.Cell().ColumnSpan(3).Element(HeaderCell).Text("Tipo");
					table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Base");
					table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tipo Factor");
					table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Tasa o Cuota");
					table.Cell().ColumnSpan(4).Element(HeaderCell).Text("Importe");

					foreach (var concept in reference.ImpuestosDR.TrasladosDR)
					{
						table.Cell().ColumnSpan(9);
						table.Cell().ColumnSpan(2).Element(TextCell).Text(concept.ImpuestoDR);
						table.Cell().ColumnSpan(3).Element(TextCell).Text($"Trasladado");
						table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.BaseDR:#,##0.00####}");
						table.Cell().ColumnSpan(4).Element(TextCell).Text(concept.TipoFactorDR);
						table.Cell().ColumnSpan(4).Element(TextCell).Text($"{concept.TasaOCuotaDR * 100:#,##0.####}%");
						table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.ImporteDR:#,##0.00####}");
					}

					foreach (var concept in reference.ImpuestosDR.RetencionesDR)
					{
						table.Cell().ColumnSpan(9);
						table.Cell().ColumnSpan(2).Element(TextCell).Text(concept.ImpuestoDR);
						table.Cell().ColumnSpan(3).Element(TextCell).Text("Retenido");
						// Unlike the payment-level summary, withheld taxes here print base, factor
						// and rate in the same way as transferred ones.
						table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.BaseDR:#,##0.00####}");
						table.Cell().ColumnSpan(4).Element(TextCell).Text(concept.TipoFactorDR);
						table.Cell().ColumnSpan(4).Element(TextCell).Text($"{concept.TasaOCuotaDR * 100:#,##0.####}%");
						table.Cell().ColumnSpan(4).Element(NumberCell).Text($"{concept.ImporteDR:#,##0.00####}");
					}
				}
			}
		});
	}
}
