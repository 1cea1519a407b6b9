/*
 * Holds receiver data of one CFDI. The first group comes from the main Receptor element in Read.
 * The payroll group is set by ReadNomina from the payroll Receptor and stays empty when the
 * document has no payroll complement.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Receptor
{
    public string RFC { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string DomicilioFiscalReceptor { get; set; } = string.Empty;
    public string ResidenciaFiscal { get; set; } = string.Empty;
    public string NumRegIdTrib { get; set; } = string.Empty;
    public string RegimenFiscalReceptor { get; set; } = string.Empty;
    public string UsoCFDI { get; set; } = string.Empty;

    // Nómina 1.2.
    public string Curp { get; set; } = string.Empty;
    public string NumSeguridadSocial { get; set; } = string.Empty;
    /// <summary>
    /// Kept as the raw attribute text; ReadNomina does not parse it into a date.
    /// </summary>
    public string FechaInicioRelLaboral { get; set; } = string.Empty;
    public string Antiguedad { get; set; } = string.Empty;
    public string TipoContrato { get; set; } = string.Empty;
    public string Sindicalizado { get; set; } = string.Empty;
    public string TipoJornada { get; set; } = string.Empty;
    public string TipoRegimen { get; set; } = string.Empty;
    public string NumEmpleado { get; set; } = string.Empty;
    public string Departamento { get; set; } = string.Empty;
    public string Puesto { get; set; } = string.Empty;
    public string RiesgoPuesto { get; set; } = string.Empty;
    public string PeriodicidadPago { get; set; } = string.Empty;
    public string Banco { get; set; } = string.Empty;
    public string CuentaBancaria { get; set; } = string.Empty;
    /// <summary>
    /// Rounded to the reader's decimal count; zero when the attribute is absent.
    /// </summary>
    public decimal SalarioBaseCotApor { get; set; }
    public decimal SalarioDiarioIntegrado { get; set; }
    public string ClaveEntFed { get; set; } = string.Empty;
}
