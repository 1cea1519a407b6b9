/*
 * Holds the header and stamp values of one CFDI, set in a single object initializer by
 * StandardCfdiReader.ReadComprobante. Coded fields hold catalog texts, and absent attributes leave
 * empty strings, zeros or default dates.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Comprobante
{
    public string Version { get; set; } = string.Empty;
    public string Serie { get; set; } = string.Empty;
    public string Folio { get; set; } = string.Empty;
    public DateTime Fecha { get; set; }
    public string Sello { get; set; } = string.Empty;
    public string NoCertificado { get; set; } = string.Empty;
    public string FormaPago { get; set; } = string.Empty;
    public string CondicionesDePago { get; set; } = string.Empty;
    /// <summary>
    /// The SubTotal attribute as read, before the discount is taken off.
    /// </summary>
    public decimal Importe { get; set; }
    public decimal Descuento { get; set; }
    /// <summary>
    /// Not read from the XML: the reader computes it as Importe minus Descuento, so 1000 − 150 =
    /// 850.
    /// </summary>
    public decimal Subtotal { get; set; }
    public string Moneda { get; set; } = string.Empty;
    public decimal TipoCambio { get; set; }
    public decimal Total { get; set; }
    public string TipoComprobante { get; set; } = string.Empty;
    public string Exportacion { get; set; } = string.Empty;
    public string MetodoPago { get; set; } = string.Empty;
    public string LugarExpedicion { get; set; } = string.Empty;

    // Timbre Fiscal Digital.
    public string VersionTimbreFiscalDigital { get; set; } = string.Empty;
    public DateTime FechaTimbrado { get; set; }
    public string RfcProvCertif { get; set; } = string.Empty;
    public string Leyenda { get; set; } = string.Empty;
    public string SelloCFD { get; set; } = string.Empty;
    public string NoCertificadoSAT { get; set; } = string.Empty;
    public string SelloSAT { get; set; } = string.Empty;

    /// <summary>
    /// Shallow copy. Every property is a string, decimal or DateTime, so the copy shares no mutable
    /// state with the original.
    /// </summary>
    public Comprobante Clone() => (Comprobante)MemberwiseClone();
}
