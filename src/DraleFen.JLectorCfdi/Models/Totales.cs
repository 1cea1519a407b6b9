/*
 * Holds the payment complement's summary totals that AddPaymentTaxesSummary copies one-to-one into
 * its decimal columns. These are public fields, not properties, and each starts at zero, so a
 * missing total appears as 0 rather than as an empty cell.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class Totales
    {
        public decimal TotalRetencionesISR;
        public decimal TotalRetencionesIVA;
        public decimal TotalRetencionesIEPS;

        public decimal TotalTrasladosBaseIVA0;
        public decimal TotalTrasladosImpuestoIVA0;

        public decimal TotalTrasladosBaseIVA8;
        public decimal TotalTrasladosImpuestoIVA8;

        public decimal TotalTrasladosBaseIVA16;
        public decimal TotalTrasladosImpuestoIVA16;

        public decimal TotalTrasladosBaseIVAExento;

        public decimal MontoTotalPagos;
    }
}
