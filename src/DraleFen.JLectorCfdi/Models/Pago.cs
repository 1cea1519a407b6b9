/*
 * Holds one payment of a payments complement, filled by ReadPagos with FormaDePagoP translated
 * through the catalog.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Pago
{
    /// <summary>
    /// Default DateTime when the attribute is missing or unparsable.
    /// </summary>
    public DateTime FechaPago { get; set; }
    public string FormaDePagoP { get; set; } = string.Empty;
    public string MonedaP { get; set; } = string.Empty;
    public decimal TipoCambioP { get; set; }
    public decimal Monto { get; set; }
    public string NumOperacion { get; set; } = string.Empty;
    public string RfcEmisorCtaOrd { get; set; } = string.Empty;
    public string NomBancoOrdExt { get; set; } = string.Empty;
    public string CtaOrdenante { get; set; } = string.Empty;
    public string RfcEmisorCtaBen { get; set; } = string.Empty;
    public string CtaBeneficiario { get; set; } = string.Empty;
    public string TipoCadPago { get; set; } = string.Empty;
    /// <summary>
    /// DoctoRelacionado children in document order; empty when the payment lists none.
    /// </summary>
    public List<DoctoRelacionado> DocumentosRelacionados { get; set; } = [];
    public ImpuestosP ImpuestosP { get; set; } = new();
}
