/*
 * Describes one scheduled download: RFC, name, credential file routes and password, workbook
 * routes with sheet names for issued and received data, and a row number with a validity flag and
 * message.
 */
namespace DraleFen.JDescarga.Domain.Entities;

public class ScheduledDownload
{
    public int ScheduledDownloadId { get; set; }
    public string Rfc { get; set; }
    public string Name { get; set; }
    public string PfxRoute { get; set; }
    public string CertRoute { get; set; }
    public string PrivateKeyRoute { get; set; }
    public string PrivateKeyPassword { get; set; }
    public string OpinionCumplimientoRoute { get; set; }
    /// <summary>
    /// Held as a string rather than a bool, so the values it accepts depend on whatever code writes
    /// it.
    /// </summary>
    public string OpinionCumplimientoWasDownload { get; set; }
    public string IssuedExcelWorkbookRoute { get; set; }
    public string IssuedSheet { get; set; }
    public string ReceivedExcelWorkbookRoute { get; set; }
    public string ReceivedSheet { get; set; }
    public int RowNumber { get; set; }
    public bool IsValid { get; set; }
    public string Message { get; set; }
}
