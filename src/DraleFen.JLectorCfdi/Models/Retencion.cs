/*
 * Holds one withheld tax line, filled by ReadImpuestos.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Retencion
{
    public string Impuesto { get; set; } = string.Empty;
    public string TipoFactor { get; set; } = string.Empty;
    public decimal Base { get; set; }
    /// <summary>
    /// Read without rounding, unlike Base and Importe.
    /// </summary>
    public decimal TasaOCuota { get; set; }
    public decimal Importe { get; set; }
}
