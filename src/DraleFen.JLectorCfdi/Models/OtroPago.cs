/*
 * Holds one payroll other-payment row; SubsidioAlEmpleo always exists and reads zero without its
 * child element.
 */
namespace DraleFen.JLectorCfdi.Models;

public class OtroPago
{
    public string TipoOtroPago { get; set; } = string.Empty;
    public string Clave { get; set; } = string.Empty;
    public string Concepto { get; set; } = string.Empty;
    public decimal Importe { get; set; }
    public SubsidioAlEmpleo SubsidioAlEmpleo { get; set; } = new();
}
