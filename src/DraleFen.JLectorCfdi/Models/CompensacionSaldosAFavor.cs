/*
 * Holds the SaldoAFavor and RemanenteSalFav amounts with a short Año, all defaulting to zero.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class CompensacionSaldosAFavor
    {
        public decimal SaldoAFavor { get; set; }
        public short Año { get; set; }
        public decimal RemanenteSalFav { get; set; }
    }
}
