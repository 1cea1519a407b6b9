/*
 * One payment-level traslado line, with the same shape as TrasladoDR but for the payment.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class TrasladoP
    {
        public string ImpuestoP { get; set; } = string.Empty;
        public decimal BaseP { get; set; }
        public string TipoFactorP { get; set; } = string.Empty;
        public decimal TasaOCuotaP { get; set; }
        public decimal ImporteP { get; set; }
    }
}
