/*
 * Holds one payment-level retention: a tax identifier and its amount.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class RetencionP
    {
        public string ImpuestoP { get; set; } = string.Empty;
        public decimal ImporteP { get; set; }
    }
}
