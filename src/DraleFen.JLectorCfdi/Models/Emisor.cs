/*
 * Holds issuer data. RFC, Nombre and RegimenFiscal come from the main Emisor element; the payroll
 * fields are set by ReadNomina.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Emisor
{
    public string RFC { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string RegimenFiscal { get; set; } = string.Empty;

    // Nómina 1.2.
    public string Curp { get; set; } = string.Empty;
    public string RegistroPatronal { get; set; } = string.Empty;
    public EntidadSNCF EntidadSNCF { get; set; } = new();
}
