/*
 * Tests that read fixture CFDI with StandardCfdiReader, export them through CfdiReportService or
 * CfdiExcelReport to a real .xlsx, and reopen it with EPPlus. Headers and Row look cells up by
 * header name, so the checks do not depend on column positions. Number turns stored cell values
 * into doubles for comparison.
 */
using System.Data;
using DraleFen.JLectorCfdi.Application.Services.Reports;
using DraleFen.JLectorCfdi.Reports;
using DraleFen.JLectorCfdi.Reports.Formats;
using DraleFen.JLectorCfdi.Reports.Helpers;
using OfficeOpenXml;

namespace DraleFen.JLectorCfdi.Tests.Reports;

public class CfdiReportServiceTests
{
	/// <summary>
	/// The report type is chosen by this exact display text.
	/// </summary>
	private const string StandardReport = "Reporte estándar de los CFDI dentro de la carpeta seleccionada";
	private const string MxnReport = "Reporte de los CFDI con conversión a MXN";
	private const string IngresoUuid = "6A0C2B5E-1D3F-4A7B-9C8D-101010101010";

	[Fact]
	public async Task The_standard_report_has_the_period_sheet_with_every_cfdi_and_the_payroll_and_payments_sheets()
	{
		using ExcelPackage report = await ExportAsync(StandardReport, removeEmptyColumns: true, decimals: 2, negativeEgress: false,
			"ingreso-4.0.xml", "egreso-3.3.xml", "pago-2.0.xml", "nomina-1.2.xml");

		// The period sheet is named after the CFDIs' month, followed by the payroll and payments
		// sheets.
		Assert.Equal(["Mar-2024", "Nómina", "Pagos"], report.Workbook.Worksheets.Select(w => w.Name));

		ExcelWorksheet main = report.Workbook.Worksheets["Mar-2024"];
		// One header row plus one row for each of the four CFDI.
		Assert.Equal(5, main.Dimension.End.Row);
		Dictionary<string, object> ingreso = Row(main, 1, "UUID", IngresoUuid);
		Assert.Equal(("EKU9003173C9", "URE180429TM6", "Ingreso"), (ingreso["RFC Emisor"], ingreso["RFC Receptor"], ingreso["Tipo de Comprobante"]));
		// 1500 × 16% = 240, and 1500 + 240 − 100 withheld = 1640.
		Assert.Equal((1500.0, 240.0, 100.0, 1640.0), (Number(ingreso["Base IVA 16%"]), Number(ingreso["IVA 16%"]), Number(ingreso["Retención ISR"]), Number(ingreso["Total"])));
		Dictionary<string, object> egreso = Row(main, 1, "Tipo de Comprobante", "Egreso");
		// 1200 × 26.5% = 318.
		Assert.Equal((1200.0, 318.0, 1634.0), (Number(egreso["Base IEPS 26.5%"]), Number(egreso["IEPS 26.5%"]), Number(egreso["Total"])));
		// With removeEmptyColumns on, the all-empty 0% IEPS column is dropped; the test at the
		// bottom keeps it.
		Assert.DoesNotContain("Base IEPS 0%", Headers(main, 1));

		ExcelWorksheet payroll = report.Workbook.Worksheets["Nómina"];
		Dictionary<string, object> nomina = Row(payroll, 1, "Clave de Percepción", "P001");
		Assert.Equal(("XOJI740919U48", 4450.01), (nomina["RFC Receptor"], Number(nomina["Importe Neto"])));
		// The P019 row also carries deduction D002, so a payroll row can hold a perception and a
		// deduction together.
		Assert.Equal("D002", Row(payroll, 1, "Clave de Percepción", "P019")["Clave de Deducción"]);

		Dictionary<string, object> pago = Row(report.Workbook.Worksheets["Pagos"], 1, "Docto. Rel: UUID", IngresoUuid);
		// Paying the full 1640 leaves a balance of 0.
		Assert.Equal((1640.0, 0.0), (Number(pago["Docto. Rel: Pagado"]), Number(pago["Docto. Rel: Saldo Insoluto"])));
		ExcelWorksheet payments = report.Workbook.Worksheets["Pagos"];
		int tipo = Headers(payments, 1).IndexOf("Tipo") + 1;
		// Rows 2 through the last row are exactly two tax lines: transferred first, then withheld.
		Assert.Equal(["Trasladado", "Retenido"], Enumerable.Range(2, payments.Dimension.End.Row - 1).Select(r => $"{payments.Cells[r, tipo].Value}"));
	}

	[Fact]
	public async Task Payroll_and_payments_replace_their_sheets_in_an_existing_workbook_named_in_capitals()
	{
		List<Models.Cfdi> cfdis = await new StandardCfdiReader(6).ReadFromFolderAsync(TestData.FolderWith("pago-2.0.xml", "nomina-1.2.xml"), CancellationToken.None);
		// The upper-case name checks that the exports accept an .XLSX extension written in
		// capitals.
		string filename = Path.Combine(TestData.NewFolder(), "REPORTE.XLSX");
		CfdiExcelReport excelReport = new();

		// The second pass must replace both sheets rather than add copies, which the sheet list
		// below confirms.
		for (int i = 0; i < 2; i++)
		{
			await excelReport.ExportPayrollAsync(filename, "Nómina", cfdis);
			await excelReport.ExportPaymentsAsync(filename, "Pagos", cfdis);
		}

		Assert.Empty(excelReport.Exceptions);
		using ExcelPackage report = new(new FileInfo(filename));
		Assert.Equal(["Nómina", "Pagos"], report.Workbook.Worksheets.Select(w => w.Name));
	}

	[Fact]
	public void A_missing_column_is_skipped_when_formatting_and_rounding()
	{
		using ExcelPackage package = new();
		ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Hoja");
		sheet.Cells["A1"].Value = "Total";
		sheet.Cells["A2"].Value = 1640m;
		// The sheet has no "ISR Retenido" column, and the call must not throw.
		CfdiExcelReportHelpers.ChangeColumnFormatToAccountingFormat("ISR Retenido", sheet);

		// A table with one row and no columns: rounding records a message in Exceptions for each
		// missing column instead of throwing.
		DataTable table = new();
		table.Rows.Add();
		DataTableInvoicesReaderFormat format = new(table);
		format.RoundColumns(2);
		Assert.Contains("Column \"Total\" cannot be rounded.", format.Exceptions);
	}

	[Fact]
	public async Task The_report_settings_keep_empty_columns_round_totals_and_turn_egress_negative()
	{
		using ExcelPackage report = await ExportAsync(StandardReport, removeEmptyColumns: false, decimals: 0, negativeEgress: true,
			"egreso-3.3.xml", "nomina-1.2.xml");

		ExcelWorksheet main = report.Workbook.Worksheets["Mar-2024"];
		Assert.Contains("Base IEPS 0%", Headers(main, 1));
		// With 0 decimals, 4450.01 becomes 4450.
		Assert.Equal(4450.0, Number(Row(main, 1, "Tipo de Comprobante", "Nómina")["Total"]));
		// NegativeEgress flips the egreso total from 1634 to −1634.
		Assert.Equal(-1634.0, Number(Row(main, 1, "Tipo de Comprobante", "Egreso")["Total"]));
		// No payment fixture is read, so no payments sheet is added.
		Assert.DoesNotContain(report.Workbook.Worksheets, w => w.Name == "Pagos");
	}

	[Fact]
	public async Task The_mxn_report_adds_its_headers_and_the_exchange_rate_of_each_cfdi()
	{
		using ExcelPackage report = await ExportAsync(MxnReport, removeEmptyColumns: true, decimals: 2, negativeEgress: false,
			"ingreso-4.0.xml", "egreso-3.3.xml");

		ExcelWorksheet main = Assert.Single(report.Workbook.Worksheets);
		// The MXN report puts the receptor, a title whose double spaces are literal, and the
		// period above its table, whose headers sit on row 8.
		Assert.Equal(("URE180429TM6", "DETALLE  DE  FACTURAS  RECIBIDAS", "DEL 1 AL 31 DE MARZO DE 2024"),
			(main.Cells["A2"].Value, main.Cells["A3"].Value, main.Cells["A4"].Value));
		// The MXN ingreso has a rate of 1, and the USD fixture carries its own rate.
		Assert.Equal(1.0, Number(Row(main, 8, "UUID", IngresoUuid)["Tipo de Cambio"]));
		Assert.Equal(17.05, Number(Row(main, 8, "Moneda", "USD")["Tipo de Cambio"]));
	}

	/// <summary>
	/// The caller owns and disposes the returned package. decimals goes to both the reader and the
	/// export settings.
	/// </summary>
	private static async Task<ExcelPackage> ExportAsync(string reportType, bool removeEmptyColumns, int decimals, bool negativeEgress, params string[] files)
	{
		List<Models.Cfdi> cfdis = await new StandardCfdiReader(6).RoundDecimals(decimals).ReadFromFolderAsync(TestData.FolderWith(files), CancellationToken.None);
		string filename = Path.Combine(TestData.NewFolder(), "reporte.xlsx");

		await new CfdiReportService().ExportReportAsync(cfdis, new CfdiReportSettings
		{
			SelectedReportType = reportType,
			ReportRoute = filename,
			RemoveEmptyColumns = removeEmptyColumns,
			MaximumDecimals = decimals,
			NegativeEgress = negativeEgress,
		});

		return new ExcelPackage(new FileInfo(filename));
	}

	/// <summary>
	/// Reads columns 1 to the last used column as strings; an empty cell becomes "".
	/// </summary>
	private static List<string> Headers(ExcelWorksheet sheet, int headerRow)
		=> Enumerable.Range(1, sheet.Dimension.End.Column).Select(c => $"{sheet.Cells[headerRow, c].Value}").ToList();

	/// <summary>The first row below the header whose column has the value, by header name.</summary>
	private static Dictionary<string, object> Row(ExcelWorksheet sheet, int headerRow, string column, string value)
	{
		List<string> headers = Headers(sheet, headerRow);
		int key = headers.IndexOf(column) + 1;
		// Covers rows headerRow+1 through the last used row. With headerRow 8 and a last row of
		// 10, these are rows 9 and 10. First throws when no row matches.
		int row = Enumerable.Range(headerRow + 1, sheet.Dimension.End.Row - headerRow).First(r => $"{sheet.Cells[r, key].Value}" == value);

		Dictionary<string, object> values = [];
		for (int c = 1; c <= headers.Count; c++)
			values.TryAdd(headers[c - 1], sheet.Cells[row, c].Value);
		return values;
	}

	private static double Number(object value) => Convert.ToDouble(value);
}
