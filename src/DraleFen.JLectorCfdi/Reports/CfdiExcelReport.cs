/*
 * Builds Excel workbooks from CFDI lists with EPPlus (OfficeOpenXml). Each public Export method
 * checks the target path with CanExport and calls a private Save method. It turns failures into
 * Spanish messages in Exceptions instead of throwing. The main and MXN-conversion exports build a
 * new package and overwrite the file. The payroll and payments exports open the file at that path
 * and replace only a worksheet of the same name, keeping the others. Data tables are built on the
 * thread pool, loaded with a header row, and styled with the instance's font, rounding,
 * empty-column and negative-egress settings as they are at save time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using DraleFen.JLectorCfdi.Converters;
using DraleFen.JLectorCfdi.Models;
using OfficeOpenXml;
using DraleFen.JLectorCfdi.Reports.Formats;
using System.IO;
using DraleFen.JLectorCfdi.Reports.Helpers;
using System.Linq;
using DraleFen.JLectorCfdi.Comparers;

namespace DraleFen.JLectorCfdi.Reports
{
    public class CfdiExcelReport
    {
        /// <summary>
        /// Messages build up across calls: CanExport and the general catch append, while the
        /// specific I/O catches clear the list first so only their message remains.
        /// </summary>
        public List<string> Exceptions { get; } = [];
        
        /// <summary>
        /// Passed to RoundColumns in GetMainDataTable; it only affects the main and MXN exports.
        /// </summary>
        private int _decimals = 6;

        private bool _removeEmptyColumns;

        private bool _negativeEgress;

        private readonly List<Cfdi> _cfdis = [];

        private string _fontName = "Default";

        private float _fontSize = 11f;

        public float FontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public string FontName
        {
            get => _fontName;
            set => _fontName = value;
        }

        public bool NegativeEgress
        {
            get => _negativeEgress;
            set => _negativeEgress = value;
        }

        /// <summary>
        /// Returns this so settings can be chained before an export, e.g.
        /// report.RoundDecimals(2).RemoveEmptyColumns().
        /// </summary>
        public CfdiExcelReport RoundDecimals(int decimals)
        {
            _decimals = decimals;
            return this;
        }

        public CfdiExcelReport RemoveEmptyColumns(bool remove = true)
        {
            _removeEmptyColumns = remove;
            return this;
        }

        /// <summary>
        /// A null or empty list returns without writing a file or adding a message.
        /// </summary>
        public async Task ExportMainTableAsync(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            if (cfdis == null || cfdis.Count == 0) return;
            try
            {
                if(!CanExport(fileName)) return;
                await SaveMainTableToExcelFile(fileName, workSheetName, cfdis);
            }
            catch (AccessViolationException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Win32Exception)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo abrir el archivo");
            }
            catch (IOException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Exception ex)
            {
                // Unlike the cases above, the list is not cleared, so earlier messages stay in
                // front of this one.
                Exceptions.Add(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same error pattern as ExportMainTableAsync, but its save step always removes
        /// empty columns, whatever RemoveEmptyColumns set.
        /// </summary>
        public async Task ExportConversionToMxnTableAsync(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            if (cfdis == null || cfdis.Count == 0) return;
            try
            {
                if(!CanExport(fileName)) return;
                await SaveConversionToMxnTableToExcelFile(fileName, workSheetName, cfdis);
            }
            catch (AccessViolationException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Win32Exception)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo abrir el archivo");
            }
            catch (IOException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.Message);
            }
        }

        private async Task SaveMainTableToExcelFile(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            // A fresh package means SaveAs replaces any existing file at fileName, including
            // sheets it held.
            using var excel = new ExcelPackage();
            using var workSheet = excel.Workbook.Worksheets.Add(workSheetName);

            // The table is built off the calling thread; with ConfigureAwait(false), the EPPlus
            // work after it may continue on a pool thread.
            using var tbl = await Task.Run(() => GetMainDataTable(cfdis, NegativeEgress, _decimals, _removeEmptyColumns)).ConfigureAwait(false);

            workSheet.Cells.LoadFromDataTable(tbl, true);
            workSheet.ApplyHeaderFormatToWorksheet();
            // Set after the header format, so the chosen font name and size cover the header row
            // too.
            workSheet.Cells.Style.Font.Name = FontName;
            workSheet.Cells.Style.Font.Size = FontSize;
            excel.SaveAs(new FileInfo(fileName));
        }

        private async Task SaveConversionToMxnTableToExcelFile(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            if (cfdis == null || cfdis.Count == 0) return;

            using var excel = new ExcelPackage();
            using var workSheet = excel.Workbook.Worksheets.Add(workSheetName);

            // Empty-column removal is forced to true here, ignoring _removeEmptyColumns.
            using var tbl = await Task.Run(() => GetMainDataTable(cfdis, NegativeEgress, _decimals, true)).ConfigureAwait(false);

            workSheet.Cells.LoadFromDataTable(tbl, true);
            workSheet.Cells.Style.Font.Name = FontName;
            workSheet.Cells.Style.Font.Size = FontSize;
            workSheet.ApplyHeaderFormatToWorksheet();
            // The helpers run in a fixed order: exchange-rate columns are moved and set before
            // MultiplyImportColumnsByExchangeRateColumns uses them.
            workSheet.MoveExchangeRateColumns();
            workSheet.CopyImportColumns();
            workSheet.SetMxnExchangeRateToOne();
            workSheet.MultiplyImportColumnsByExchangeRateColumns();

            // Counts invoices per issuer RFC, highest first; e.g. issuers A, A, B give (A, 2), (B,
            // 1).
            var emitidos = cfdis.Select(x => x.Emisor.RFC)
                .GroupBy(x => x)
                .Select(x => new
                {
                    x.Key,
                    Count = x.Count()
                })
                .OrderByDescending(x => x.Count);
            var recibidos = cfdis.Select(x => x.Receptor.RFC)
                .GroupBy(x => x)
                .Select(x => new
                {
                    x.Key,
                    Count = x.Count()
                })
                .OrderByDescending(x => x.Count);
            // Keeps every RFC tied for the top count; e.g. counts A=3, B=3, C=1 yield A and B,
            // joined later as "A, B". The query is lazy, so First() re-runs the grouping when it
            // is enumerated.
            var rfcMasComunesEmisor = emitidos
                .TakeWhile(x => x.Count == emitidos.First().Count);
            var rfcMasComunesRecibidos = recibidos
                .TakeWhile(x => x.Count == recibidos.First().Count);

            var rfcConMasFacturas = string.Empty;
            // Both sequences have at least one entry because of the empty check above. A tie goes
            // to the received branch; e.g. top issuer 7 vs top receiver 2 picks EMITIDAS, while 5
            // vs 5 picks RECIBIDAS.
            if (emitidos.FirstOrDefault()?.Count > recibidos.FirstOrDefault()?.Count)
            {
                rfcConMasFacturas = string.Join(", ", rfcMasComunesEmisor.Select(x => x.Key));
                workSheet.InsertReportHeaders(rfcConMasFacturas, "DETALLE  DE  FACTURAS  EMITIDAS");
            }
            else
            {
                rfcConMasFacturas = string.Join(", ", rfcMasComunesRecibidos.Select(x => x.Key));
                workSheet.InsertReportHeaders(rfcConMasFacturas, "DETALLE  DE  FACTURAS  RECIBIDAS");
            }

            // The font is applied again after the column helpers and report headers, making it the
            // last style step before saving.
            workSheet.Cells.Style.Font.Name = FontName;
            workSheet.Cells.Style.Font.Size = FontSize;
            excel.SaveAs(new FileInfo(fileName));
        }

        /// <summary>
        /// There is no null or empty check here. A null list fails inside the save step and its
        /// message is appended by the general catch.
        /// </summary>
        public async Task ExportPayrollAsync(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            try
            {
                if(!CanExport(fileName)) return;
                await SavePayrollToExcelFile(fileName, workSheetName, cfdis);
            }
            catch (AccessViolationException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Win32Exception)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo abrir el archivo");
            }
            catch (IOException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.Message);
            }
        }

        private async Task SavePayrollToExcelFile(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            // Opens the workbook already at fileName, so other sheets survive. A sheet with the
            // same name is deleted first because Worksheets.Add rejects a name already in the
            // workbook.
            using var excel = new ExcelPackage(new FileInfo(fileName));
            if (excel.Workbook.Worksheets[workSheetName] != null) excel.Workbook.Worksheets.Delete(workSheetName);
            using var workSheet = excel.Workbook.Worksheets.Add(workSheetName);

            var payrollCfdis = cfdis.Where(cfdi => cfdi.EsNomina).ToList();

            // Orders by issuer, receiver, payment period start, folio (compared by
            // SemiNumericComparer, not plain string order), then date.
            payrollCfdis = [.. payrollCfdis.OrderBy(c => c.Emisor.RFC)
                .ThenBy(c => c.Receptor.RFC)
                .ThenBy(c => c.ComplementoNomina.FechaInicialPago)
                .ThenBy(c => c.Comprobante.Folio, new SemiNumericComparer())
                .ThenBy(c => c.Comprobante.Fecha)];

            using var dt = await Task.Run(() => GetPayrollDataTable(payrollCfdis)).ConfigureAwait(false);

            workSheet.Cells.LoadFromDataTable(dt, true);
            workSheet.Cells.Style.Font.Name = FontName;
            workSheet.Cells.Style.Font.Size = FontSize;
            // Unlike the main export, the payroll header format runs after the font is set.
            workSheet.ApplyHeaderFormatToPayrollWorksheet();
            excel.SaveAs(new FileInfo(fileName));
        }

        public async Task ExportPaymentsAsync(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            try
            {
                if(!CanExport(fileName)) return;
                await SavePaymentsToExcelFile(fileName, workSheetName, cfdis);
            }
            catch (AccessViolationException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Win32Exception)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo abrir el archivo");
            }
            catch (IOException)
            {
                Exceptions.Clear();
                Exceptions.Add("No se pudo guardar el archivo, hay otro proceso utilizándolo");
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.Message);
            }
        }

        private async Task SavePaymentsToExcelFile(string fileName, string workSheetName, List<Cfdi> cfdis)
        {
            using var excel = new ExcelPackage(new FileInfo(fileName));
            if (excel.Workbook.Worksheets[workSheetName] != null) excel.Workbook.Worksheets.Delete(workSheetName);
            using var workSheet = excel.Workbook.Worksheets.Add(workSheetName);

            // Only exact, case-sensitive "Pago" matches.
            var paymentsCfdis = cfdis.Where(cfdi => cfdi.Comprobante.TipoComprobante == "Pago").ToList();

            paymentsCfdis = [.. paymentsCfdis.OrderBy(c => c.Emisor.RFC)
                .ThenBy(c => c.Receptor.RFC)
                .ThenBy(c => c.Comprobante.Serie)
                .ThenBy(c => c.Comprobante.Folio, new SemiNumericComparer())
                .ThenBy(c => c.Comprobante.Fecha)];

            using var dt = await Task.Run(() => GetPaymentsDataTable(paymentsCfdis)).ConfigureAwait(false);

            workSheet.Cells.LoadFromDataTable(dt, true);
            // Font name and size go to the header helper here instead of being set on the cells
            // directly.
            workSheet.ApplyHeaderFormatToPaymentsWorksheet(FontName, FontSize);
            excel.SaveAs(new FileInfo(fileName));
        }

        private static DataTable GetPayrollDataTable(List<Cfdi> payrollCfdis)
        {
            // ChangeColumnsName works on the same dt instance, so the returned table carries the
            // new column names.
            var dt = CfdiToCfdiPayrollDataTableConverter.Convert(payrollCfdis);
            var format = new DataTablePayrollFormat(dt);
            format.ChangeColumnsName();
            return dt;
        }

        private static DataTable GetPaymentsDataTable(List<Cfdi> paymentsCfdis)
        {
            return CfdiToCfdiPaymentsDataTableConverter.Convert(paymentsCfdis);
        }

        private static DataTable GetMainDataTable(List<Cfdi> cfdis, bool negativeEgress, int decimals, bool removeEmptyColumns)
        {
            var tbl = new DataTable();

            // A null list fails with InvalidOperationException; an empty list gives a table with
            // columns but no rows.
            if (cfdis == null)
            {
                throw new InvalidOperationException("cfdis no puede ser nulo.");
            }

            var cfdiModels = new List<CfdiModel>();
            foreach (var cfdi in cfdis)
            {
                var cfdiModel = cfdi.ConvertCfdiToCfdiModel();
                cfdiModels.Add(cfdiModel);
            }

            if (negativeEgress)
            {
                // Only models whose TipoDeComprobante is exactly "Egreso" are passed to
                // SwitchToNegative.
                cfdiModels.Where(x => x.TipoDeComprobante == "Egreso").ToList().SwitchToNegative();
            }

            var cfdiModelsOrdered = cfdiModels.OrderBy(c => c.RFCEmisor)
                .ThenBy(c => c.RFCReceptor)
                .ThenBy(c => c.Serie)
                .ThenBy(c => c.Folio, new SemiNumericComparer())
                .ThenBy(c => c.Fecha)
                .ToList();

            // Replaces the contents with the sorted order, which ToDataTable then uses as the row
            // order.
            cfdiModels.Clear();
            cfdiModels.AddRange(cfdiModelsOrdered);

            tbl = cfdiModels.ToDataTable();
            var dataTableInvoicesReaderFormat = new DataTableInvoicesReaderFormat(tbl);
            // Rounding runs before the columns are renamed. Midpoints go away from zero, e.g.
            // 0.125 at two decimals becomes 0.13, not 0.12.
            dataTableInvoicesReaderFormat.RoundColumns(decimals, MidpointRounding.AwayFromZero);
            dataTableInvoicesReaderFormat.ChangeColumnsName();

            if (removeEmptyColumns)
            {
                // Runs after renaming, so it sees the renamed columns.
                dataTableInvoicesReaderFormat.RemoveColumnsZero();
            }

            return tbl;
        }

        /// <summary>
        /// Accepts only a non-empty path whose full path ends in ".xlsx" in any case; e.g. "a.XLSX"
        /// passes and "a.xls" fails. An invalid path can make FileInfo throw, and the caller's
        /// catch blocks record it.
        /// </summary>
        private bool CanExport(string filename)
        {
            var canExport = true;

            if (string.IsNullOrEmpty(filename) || !new FileInfo(filename).FullName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                Exceptions.Add("El archivo no se puede guardar " +
                    "porque la ruta no está especificada correctamente.");
                canExport = false;
            }

            return canExport;
        }
    }
}
