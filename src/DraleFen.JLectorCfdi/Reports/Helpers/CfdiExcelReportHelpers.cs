/*
 * Reshapes and formats EPPlus worksheets of a CFDI report by finding columns from their header
 * text, not from fixed positions. It applies accounting number formats, freezes and styles the
 * header row, and duplicates the "Importe" to "Total" block. It fills and moves the exchange rate
 * beside "Moneda", writes formulas that convert the duplicated block, sorts rows by "Tipo de
 * Comprobante", and inserts title rows above the table. Most methods read headers from row 1.
 * InsertReportHeaders pushes the header row down to row 8, so those methods only find their
 * columns if they run before it.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace DraleFen.JLectorCfdi.Reports.Helpers;

public static class CfdiExcelReportHelpers
{
    /// <summary>
    /// Gives every cell below a matching header the accounting format, then widens that column to
    /// fit. If no header matches, the sheet is left unchanged.
    /// </summary>
    public static void ChangeColumnFormatToAccountingFormat(
        string columnName,
        ExcelWorksheet worksheet
    )
    {
        // Scans rows 1 to 10 across every used column and takes the first cell whose text equals
        // columnName, ignoring case. The "as string" skips non-text cells. An empty sheet has a
        // null Dimension and would throw here.
        var column = worksheet.Cells[1, 1, 10, worksheet.Dimension.End.Column]
            .AsEnumerable()
            .FirstOrDefault(x => string.Equals(x.Value as string, columnName, StringComparison.OrdinalIgnoreCase));

        if (column == null)
            return;

        // The range runs from the row just under the found header down to the last used row, in
        // that one column only.
        ExcelRangeBase columnData =
            worksheet.Cells[
                column.Start.Row + 1,
                column.Start.Column,
                worksheet.Dimension.End.Row,
                column.Start.Column
            ];

        // Excel accounting format with four sections for positive, negative, zero and text. Zero
        // shows as a dash.
        columnData.Style.Numberformat.Format =
            "_-* #,##0.00_-;-* #,##0.00_-;_-* \"-\"??_-;_-@_-";
        columnData.AutoFitColumns();
    }

    public static int GetRowIndex(string rowValue, List<ExcelRangeBase> cells)
    {
        return 0;
    }

    /// <summary>
    /// Returns the sheet column of the first cell whose value matches exactly, case-sensitive.
    /// First throws when there is no match, and the cast throws on a non-text cell met before the
    /// match.
    /// </summary>
    public static int GetColumnIndex(string columnName, List<ExcelRangeBase> cells)
    {
        return cells.First(x =>
            string.Equals((string)x.Value, columnName, StringComparison.Ordinal)).Start.Column;
    }

    /// <summary>
    /// TakeLast(Count - from) drops the first "from" cells. Because callers pass lists that start
    /// at column 1, the search begins at column from + 1. For example, from = 5 skips columns 1–5
    /// and starts at column 6.
    /// </summary>
    public static int GetColumnIndex(string columnName, List<ExcelRangeBase> cells, int from)
    {
        return cells.TakeLast(cells.Count - from).First(x =>
            string.Equals((string)x.Value, columnName, StringComparison.Ordinal)).Start.Column;
    }
    public static void ApplyHeaderFormatToWorksheet(this ExcelWorksheet workSheet)
    {
        var cells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        // All three headers must exist in row 1, or GetColumnIndex throws before any formatting
        // happens.
        var importColumnIndex = GetColumnIndex("Importe", cells);
        var totalColumnIndex = GetColumnIndex("Total", cells);
        var warningsColumnIndex = GetColumnIndex("Errores", cells);

        ChangeColumnFormatToAccountingFormat("Monto de Pago Complemento", workSheet);

        // One range covers every column from "Importe" through "Total", so this assumes the two
        // headers bound a contiguous money block.
        workSheet
            .Cells[2, importColumnIndex, workSheet.Dimension.End.Row, totalColumnIndex]
            .Style
            .Numberformat
            .Format = "_-* #,##0.00_-;-* #,##0.00_-;_-* \"-\"??_-;_-@_-";

        workSheet
            .Cells[2, importColumnIndex, workSheet.Dimension.End.Row, totalColumnIndex]
            .AutoFitColumns();

        // Empty "Errores" cells receive a single space, so none of them stays empty.
        for (int row = 2; row <= workSheet.Dimension.End.Row; row++)
        {
            if (string.IsNullOrEmpty((string)workSheet.Cells[row, warningsColumnIndex].Value))
                workSheet.Cells[row, warningsColumnIndex].Value = " ";
        }

        ChangeColumnFormatToAccountingFormat("ISR Retenido", workSheet);

        // Keeps row 1 visible while scrolling, with no frozen columns.
        workSheet.View.FreezePanes(2, 1);

        workSheet.Row(1).Height = 45;
        workSheet.Row(1).Style.WrapText = true;
        workSheet.Row(1).Style.Font.Bold = true;
        workSheet.Row(1).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        workSheet.Row(1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
    }

    public static void MoveExchangeRateColumns(this ExcelWorksheet workSheet)
    {
        var headerCells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        var currencyColumnIndex = GetColumnIndex("Moneda", headerCells);
        var totalColumnIndex = GetColumnIndex("Total", headerCells);

        // Two empty columns open right after "Total". Inserting first gives the copy a
        // destination, and copying before the delete keeps the data from being lost.
        workSheet.InsertColumn(totalColumnIndex + 1, 2);

        workSheet
            .Cells[1, currencyColumnIndex + 2, workSheet.Dimension.End.Row, currencyColumnIndex + 3]
            .Copy(workSheet.Cells[1, totalColumnIndex + 1, workSheet.Dimension.End.Row, totalColumnIndex + 2]);

        // Removes the original two columns starting two places right of "Moneda". Columns to their
        // right shift left by two.
        workSheet.DeleteColumn(currencyColumnIndex + 2, 2);
    }

    public static void CopyImportColumns(this ExcelWorksheet workSheet)
    {
        var headerCells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        var currencyColumnIndex = GetColumnIndex("Moneda", headerCells);
        var importColumnIndex = GetColumnIndex("Importe", headerCells);
        var totalColumnIndex = GetColumnIndex("Total", headerCells);

        // This is the width of the block including both ends. For example, "Importe" at 10 and
        // "Total" at 14 give 5 inserted columns.
        var insertedColumnsQuantity = totalColumnIndex - importColumnIndex + 1;

        workSheet.InsertColumn(currencyColumnIndex + 2, insertedColumnsQuantity);

        var newHeaderCells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        // The header row is re-read because the insert shifted columns. The copy's destination
        // ends at the first "Total" found at or after the old "Total" position.
        var secondTotalColumnIndex = GetColumnIndex("Total", newHeaderCells, totalColumnIndex - 1);

        workSheet
            .Cells[1, importColumnIndex, workSheet.Dimension.End.Row, totalColumnIndex]
            .Copy(workSheet.Cells[1, currencyColumnIndex + 2, workSheet.Dimension.End.Row, secondTotalColumnIndex]);
    }

    public static void SetMxnExchangeRateToOne(this ExcelWorksheet workSheet)
    {
        var headerCells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        var currencyColumnIndex = GetColumnIndex("Moneda", headerCells);
        // The exchange rate is taken to sit directly right of "Moneda".
        var exchangeRateColumnIndex = currencyColumnIndex + 1;

        for (int row = 2; row <= workSheet.Dimension.Rows; row++)
        {
            // Rows in MXN, matched case-insensitively, get a rate of 1. Rows in other currencies
            // keep whatever value they already hold.
            if (string.Equals((string)workSheet.Cells[row, currencyColumnIndex].Value, "MXN", StringComparison.OrdinalIgnoreCase))
                workSheet.Cells[row, exchangeRateColumnIndex].Value = 1;
        }

        // Uses the same accounting layout with four decimals, suited to exchange rates.
        workSheet
            .Cells[2, exchangeRateColumnIndex, workSheet.Dimension.End.Row, exchangeRateColumnIndex]
            .Style
            .Numberformat
            .Format = "_-* #,##0.0000_-;-* #,##0.0000_-;_-* \"-\"??_-;_-@_-";
    }

    public static void MultiplyImportColumnsByExchangeRateColumns(this ExcelWorksheet workSheet)
    {
        var headerCells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        var importColumnIndex = GetColumnIndex("Importe", headerCells);
        var totalColumnIndex = GetColumnIndex("Total", headerCells);
        var secondImportColumnIndex = GetColumnIndex("Importe", headerCells, importColumnIndex + 1);
        var secondTotalColumnIndex = GetColumnIndex("Total", headerCells, totalColumnIndex + 1);
        var exchangeRateColumnIndex = GetColumnIndex("Tipo de Cambio", headerCells);

        // The "$" fixes the rate's column while leaving its row relative. For example, with the
        // rate in E and "Importe" in J, the formula is "=$E2*J2".
        workSheet.Cells[2, secondImportColumnIndex].Formula =
            $"=${workSheet.Cells[2, exchangeRateColumnIndex].Address}*{workSheet.Cells[2, importColumnIndex].Address}";

        // Copying the seed formula moves its relative references. Copied to row 5 one column
        // right, it becomes "=$E5*K5", so each duplicated cell multiplies its matching original by
        // that row's rate.
        for (int column = secondImportColumnIndex; column <= secondTotalColumnIndex; column++)
        {
            for (int row = 2; row <= workSheet.Dimension.End.Row; row++)
                workSheet.Cells[2, secondImportColumnIndex].Copy(workSheet.Cells[row, column]);
        }
    }

    public static void OrderByCfdiType(ExcelWorksheet workSheet)
    {
        // An empty sheet or one with only a header row has nothing to sort.
        if (workSheet.Dimension == null || workSheet.Dimension.End.Row <= 1)
            return;

        var cells = workSheet
            .Cells[1, 1, 1, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        // Sort takes a zero-based offset within the range, and the range starts at column 1, so
        // the sheet column minus one selects it.
        int typeColumnIndex = GetColumnIndex("Tipo de Comprobante", cells);

        // Sort the worksheet dimension in place, ordering rows from the first row down
        // to the last by the cfdi type column. The header row (1) is excluded.
        workSheet
            .Cells[
                2,
                1,
                workSheet.Dimension.End.Row,
                workSheet.Dimension.End.Column
            ]
            .Sort(typeColumnIndex - 1);
    }

    public static void InsertReportHeaders(
        this ExcelWorksheet workSheet,
        string reportOwner,
        string subtitle
    )
    {
        // Seven new rows go on top, which moves the old header row to row 8 and the first data row
        // to row 9.
        workSheet.InsertRow(1, 7);
        workSheet.Cells["A2"].Value = reportOwner;
        workSheet.Cells["A3"].Value = subtitle;

        // The period comes from cell M9, in the first data row, and must hold parseable date text.
        // It is then reset to the first day of that month.
        var date = DateTime.Parse((string)workSheet.Cells["M9"].Value);
        date = new DateTime(date.Year, date.Month, 1);

        // The last day is found as the first of next month minus one day. A date in February of a
        // leap year gives "DEL 1 AL 29 DE FEBRERO DE …".
        workSheet.Cells["A4"].Value = $"DEL 1 AL {date.AddMonths(1).AddDays(-1).Day} DE {GetMonth(date)} DE {date.Year}";
        workSheet.Cells["A6"].Value = "FACTURAS PUE Y PPD";

        using (var ticketHeaders = workSheet.Cells["A2:A6"])
        {
            ticketHeaders.Style.Font.Bold = true;
            ticketHeaders.Style.Font.Size = 9;
        }

        // Headers now sit in row 8, so columns are looked up there.
        var exchangeRateCells = workSheet
            .Cells[8, 1, 8, workSheet.Dimension.End.Column]
            .AsEnumerable()
            .ToList();

        // When "Importe" or "Total" is missing, the exception is swallowed and the row 7 group
        // labels are left out or only partly written.
        try
        {
            var importIndex = GetColumnIndex("Importe", exchangeRateCells);
            var totalIndex = GetColumnIndex("Total", exchangeRateCells);
            var exchangeCurrencyCells = workSheet.Cells[7, importIndex, 7, totalIndex];
            workSheet.Cells[7, importIndex].Value = "Moneda Extranjera/MXN";
            // CenterContinuous centers the single label across the whole "Importe" to "Total" span
            // without merging cells.
            exchangeCurrencyCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
            exchangeCurrencyCells.Style.Font.Bold = true;
            exchangeCurrencyCells.AutoFitColumns();

            // The second block is searched past the first "Total", and its "Total" after its own
            // "Importe".
            var mxnImportIndex = GetColumnIndex("Importe", exchangeRateCells, totalIndex);
            var mxnTotalIndex = GetColumnIndex("Total", exchangeRateCells, mxnImportIndex);
            var mxnCurrencyCells = workSheet.Cells[7, mxnImportIndex, 7, mxnTotalIndex];
            workSheet.Cells[7, mxnImportIndex].Value = "MXN";
            mxnCurrencyCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.CenterContinuous;
            mxnCurrencyCells.Style.Font.Bold = true;
            mxnCurrencyCells.AutoFitColumns();
        }
        catch
        {
        }

        workSheet.View.UnFreezePanes();
        // Rows 1–8 and columns A–F stay fixed while scrolling.
        workSheet.View.FreezePanes(9, 7);
    }

    private static string GetMonth(DateTime date)
    {
        // Spanish upper-case month name. Month is always between 1 and 12, so the empty default is
        // never reached.
        return date.Month switch
        {
            1 => "ENERO",
            2 => "FEBRERO",
            3 => "MARZO",
            4 => "ABRIL",
            5 => "MAYO",
            6 => "JUNIO",
            7 => "JULIO",
            8 => "AGOSTO",
            9 => "SEPTIEMBRE",
            10 => "OCTUBRE",
            11 => "NOVIEMBRE",
            12 => "DICIEMBRE",
            _ => "",
        };
    }

    public static void ApplyHeaderFormatToPayrollWorksheet(this ExcelWorksheet workSheet)
    {
        workSheet.View.FreezePanes(2, 1);

        workSheet.Row(1).Height = 45;
        workSheet.Row(1).Style.WrapText = true;
        workSheet.Row(1).Style.Font.Bold = true;
        workSheet.Row(1).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        workSheet.Row(1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

        // Every data cell in every used column receives the accounting format, text cells
        // included. The format's text section displays text as entered.
        workSheet
            .Cells[2, 1, workSheet.Dimension.End.Row, workSheet.Dimension.End.Column]
            .Style
            .Numberformat
            .Format = "_-* #,##0.00_-;-* #,##0.00_-;_-* \"-\"??_-;_-@_-";
    }

    public static void ApplyHeaderFormatToPaymentsWorksheet(
        this ExcelWorksheet workSheet,
        string fontName,
        float fontSize
    )
    {
        // Font name and size are set on the sheet's whole cell range before the other formatting.
        workSheet.Cells.Style.Font.Name = fontName;
        workSheet.Cells.Style.Font.Size = fontSize;

        // Each call is a no-op when its header is absent, so payment sheets without some of these
        // columns still format.
        ChangeColumnFormatToAccountingFormat("Monto", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Retenciones ISR", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Retenciones IVA", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Retenciones IEPS", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Base IVA 0%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Impuesto IVA 0%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Base IVA 8%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Impuesto IVA 8%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Base IVA 16%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Impuesto IVA 16%", workSheet);
        ChangeColumnFormatToAccountingFormat("Total Traslados Base IVA Exento", workSheet);
        ChangeColumnFormatToAccountingFormat("Monto Total Pagos", workSheet);
        ChangeColumnFormatToAccountingFormat("Docto. Rel: Saldo Anterior", workSheet);
        ChangeColumnFormatToAccountingFormat("Docto. Rel: Pagado", workSheet);
        ChangeColumnFormatToAccountingFormat("Docto. Rel: Saldo Insoluto", workSheet);
        ChangeColumnFormatToAccountingFormat("Base", workSheet);
        ChangeColumnFormatToAccountingFormat("Importe", workSheet);

        // Freezes row 1 and columns A–C.
        workSheet.View.FreezePanes(2, 4);

        workSheet.Row(1).Height = 45;
        workSheet.Row(1).Style.WrapText = true;
        workSheet.Row(1).Style.Font.Bold = true;
        workSheet.Row(1).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        workSheet.Row(1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
    }
}
