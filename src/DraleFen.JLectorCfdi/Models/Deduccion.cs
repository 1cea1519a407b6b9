/*
 * Holds one payroll deduction row; ReadNomina translates its type through the catalog.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Deduccion
{
    public string TipoDeduccion { get; set; } = string.Empty;
    public string Clave { get; set; } = string.Empty;
    public string Concepto { get; set; } = string.Empty;
    public decimal Importe { get; set; }
}
