/*
 * Writes a CFDI list to an Excel workbook, following a report type that is chosen by its display
 * label. ExportReportAsync picks the standard path or the MXN-conversion path. Each path builds a
 * CfdiExcelReport from the settings and writes the main sheet, named after the months the CFDIs
 * cover. It then adds a payroll sheet or a payments sheet only when the list holds such documents.
 * Every sheet goes to the same path, settings.ReportRoute, and each export is awaited before the
 * next one starts.
 */
using DraleFen.JLectorCfdi.Models;
using DraleFen.JLectorCfdi.Reports;

namespace DraleFen.JLectorCfdi.Application.Services.Reports;

public class CfdiReportService
{
    /// <summary>
    /// A null or empty list writes nothing. The report type is compared with exact label text, so a
    /// label that matches no case also returns without writing anything. The concepts report throws
    /// NotSupportedException instead.
    /// </summary>
    public async Task ExportReportAsync(List<Cfdi> cfdis, CfdiReportSettings settings, IProgress<string>? progress = null)
    {
        if (cfdis == null || cfdis.Count == 0)
        {
            return;
        }

        switch (settings.SelectedReportType)
        {
            case "Reporte estándar de los CFDI dentro de la carpeta seleccionada":
                await ExportarReporteExcelAsync(cfdis, settings, progress).ConfigureAwait(false);
                break;
            case "Reporte de los CFDI con conversión a MXN":
                await ExportarReporteExcelConversionMxnAsync(cfdis, settings, progress).ConfigureAwait(false);
                break;
            case "Reporte de los conceptos de los CFDI":
                throw new NotSupportedException("El reporte con conceptos desglosados no está soportado por el momento.");
        }
    }

    private async Task ExportarReporteExcelAsync(List<Cfdi> cfdis, CfdiReportSettings settings, IProgress<string>? progress)
    {
        progress?.Report("Exportando a Excel...");

        CfdiExcelReport excelReport = GetExcelReport(settings);

        await ExportMainTableExcelReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
        await ExportPayrollExcelReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
        await ExportPaymentsExcelReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the same sequence as ExportarReporteExcelAsync, except that the first sheet is the MXN
    /// conversion table instead of the main table.
    /// </summary>
    private async Task ExportarReporteExcelConversionMxnAsync(List<Cfdi> cfdis, CfdiReportSettings settings, IProgress<string>? progress)
    {
        progress?.Report("Exportando a Excel...");

        CfdiExcelReport excelReport = GetExcelReport(settings);

        await ExportConversionToMxnReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
        await ExportPayrollExcelReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
        await ExportPaymentsExcelReportAsync(cfdis, excelReport, settings.ReportRoute).ConfigureAwait(false);
    }

    /// <summary>
    /// Copies the settings onto a new report. The value returned by the chained RoundDecimals and
    /// RemoveEmptyColumns calls is discarded, and excelReport is what gets configured further and
    /// returned.
    /// </summary>
    private CfdiExcelReport GetExcelReport(CfdiReportSettings settings)
    {
        CfdiExcelReport excelReport = new()
        {
            NegativeEgress = settings.NegativeEgress
        };

        _ = excelReport
            .RoundDecimals(settings.MaximumDecimals)
            .RemoveEmptyColumns(settings.RemoveEmptyColumns);

        excelReport.FontName = settings.FontName;

        // FontSize is stored as text and parsed with the current culture. When parsing fails, for
        // example on an empty string, FontSize is never assigned and the report keeps whatever
        // size it already had.
        if (float.TryParse(settings.FontSize, out float size))
        {
            excelReport.FontSize = size;
        }

        return excelReport;
    }

    private static async Task ExportMainTableExcelReportAsync(List<Cfdi> cfdis, CfdiExcelReport report, string filename)
    {
        // The "Periodo" fallback applies only to an empty list, and ExportReportAsync has already
        // returned before reaching here in that case.
        string period = cfdis.Count > 0
            ? GetWorksheetName(cfdis)
            : "Periodo";

        await report.ExportMainTableAsync(filename, period, cfdis).ConfigureAwait(false);
    }

    private static async Task ExportConversionToMxnReportAsync(List<Cfdi> cfdis, CfdiExcelReport report, string filename)
    {
        string period = cfdis.Count > 0
            ? GetWorksheetName(cfdis)
            : "Periodo";

        await report.ExportConversionToMxnTableAsync(filename, period, cfdis).ConfigureAwait(false);
    }

    private static async Task ExportPaymentsExcelReportAsync(List<Cfdi> cfdis, CfdiExcelReport report, string filename)
    {
        // The payments sheet is written only when at least one Comprobante has type "Pago". The
        // full list is passed, not only the payments.
        bool existPayments = cfdis.Exists(x => x.Comprobante.TipoComprobante == "Pago");

        if (existPayments)
        {
            string paymentsSheetName = "Pagos";
            await report.ExportPaymentsAsync(filename, paymentsSheetName, cfdis).ConfigureAwait(false);
        }
    }

    private static async Task ExportPayrollExcelReportAsync(List<Cfdi> cfdis, CfdiExcelReport report, string filename)
    {
        // Uses the same pattern as the payments sheet, but keyed on the EsNomina flag.
        bool existPayroll = cfdis.Exists(x => x.EsNomina);

        if (existPayroll)
        {
            string payrollSheetName = "Nómina";
            await report.ExportPayrollAsync(filename, payrollSheetName, cfdis).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds the sheet name from the span of months the CFDIs cover, using the first CFDI's month
    /// and year as the reference.
    /// </summary>
    private static string GetWorksheetName(List<Cfdi> cfdis)
    {
        var month = cfdis.FirstOrDefault()?.Comprobante.Fecha.Month;
        var year = cfdis.FirstOrDefault()?.Comprobante.Fecha.Year;

        // These values are null only when the list is empty.
        if (!month.HasValue || !year.HasValue)
        {
            return "Periodo";
        }

        // When every CFDI shares the reference month and year, the name is one month, for example
        // "Mar-" followed by the year.
        if (cfdis.TrueForAll(cfdi => cfdi.Comprobante.Fecha.Month == month && cfdi.Comprobante.Fecha.Year == year))
        {
            return $"{GetMonthInLetter(month)}-{year}";
        }

        // Collects the distinct (year, month) pairs in chronological order. The names below use
        // only the first and last pair, so gaps are hidden: January, March and May of one year
        // give "Ene-May" followed by the year.
        var dates = cfdis
            .Select(cfdi => (Year: cfdi.Comprobante.Fecha.Year, Month: cfdi.Comprobante.Fecha.Month))
            .Distinct()
            .OrderBy(date => date.Year)
            .ThenBy(date => date.Month)
            .ToList();

        // With exactly two distinct months, the same year gives "Mar y Abr" followed by the year.
        // A year change gives each month with its own year, joined by " y ".
        if (dates.Count == 2)
        {
            if (dates[0].Year != dates[1].Year)
            {
                return $"{GetMonthInLetter(dates[0].Month)}-{dates[0].Year} y {GetMonthInLetter(dates[1].Month)}-{dates[1].Year}";
            }

            return $"{GetMonthInLetter(dates[0].Month)} y {GetMonthInLetter(dates[1].Month)} {dates[0].Year}";

        }

        if (dates.Count > 2)
        {
            // The comparison is against the first CFDI's year, not the year of the first sorted
            // pair.
            if (dates.TrueForAll(cfdi => cfdi.Year == year))
            {
                return $"{GetMonthInLetter(dates[0].Month)}-{GetMonthInLetter(dates.Last().Month)} {year}";
            }

            return $"{GetMonthInLetter(dates[0].Month)}-{dates[0].Year} a {GetMonthInLetter(dates.Last().Month)}-{dates.Last().Year}";
        }

        // This line is reached only with fewer than two distinct pairs, a case the earlier checks
        // already return for.
        return "Periodo";
    }

    /// <summary>
    /// Maps a month number to a Spanish three-letter abbreviation. Null, or anything outside 1 to
    /// 12, yields "Periodo".
    /// </summary>
    private static string GetMonthInLetter(int? month) => month switch
    {
        1 => "Ene",
        2 => "Feb",
        3 => "Mar",
        4 => "Abr",
        5 => "May",
        6 => "Jun",
        7 => "Jul",
        8 => "Ago",
        9 => "Sep",
        10 => "Oct",
        11 => "Nov",
        12 => "Dic",
        _ => "Periodo"
    };
}
