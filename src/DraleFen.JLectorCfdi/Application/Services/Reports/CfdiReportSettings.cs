/*
 * Holds the plain options CfdiReportService reads. FontSize is kept as text and parsed there, and
 * a failed parse leaves the report's own size.
 */
namespace DraleFen.JLectorCfdi.Application.Services.Reports;

public class CfdiReportSettings
{
    public string SelectedReportType { get; set; } = string.Empty;
    public string ReportRoute { get; set; } = string.Empty;
    public bool NegativeEgress { get; set; }
    public int MaximumDecimals { get; set; }
    public bool RemoveEmptyColumns { get; set; }
    public string FontName { get; set; } = "Aptos";
    public string FontSize { get; set; } = "9";
}
