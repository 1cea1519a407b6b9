/*
 * Holds one invoice line as built by ReadConcepto, with its nested taxes, customs number and
 * property account.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Concepto
{
    public string ClaveProdServ { get; set; } = string.Empty;
    public string NoIdentificacion { get; set; } = string.Empty;
    public decimal Cantidad { get; set; }
    public string ClaveUnidad { get; set; } = string.Empty;
    public string Unidad { get; set; } = string.Empty;
    /// <summary>
    /// Upper-cased by the reader when ConvertConceptsToUpperCase is set.
    /// </summary>
    public string Descripcion { get; set; } = string.Empty;
    public decimal ValorUnitario { get; set; }
    public decimal Importe { get; set; }
    public decimal Descuento { get; set; }
    /// <summary>
    /// Set to Importe minus Descuento, both already rounded by the reader.
    /// </summary>
    public decimal Subtotal { get; set; }
    public string ObjetoImpuesto { get; set; } = string.Empty;
    public Impuestos Impuestos { get; set; } = new();
    public InformacionAduanera InformacionAduanera { get; set; } = new();
    public string CuentaPredial { get; set; } = string.Empty;
}
