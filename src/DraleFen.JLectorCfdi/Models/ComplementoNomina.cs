/*
 * Groups payroll complement data: version, type and period strings, a decimal day count and
 * totals, and nested Percepciones, Deducciones, OtrosPagos and Incapacidades. Nested objects and
 * lists start non-null and empty, and the totals are stored values that nothing here computes from
 * the nested items.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class ComplementoNomina
    {
        public string Version { get; set; } = string.Empty;
        public string TipoNomina { get; set; } = string.Empty;
        public string FechaPago { get; set; } = string.Empty;
        public string FechaInicialPago { get; set; } = string.Empty;
        public string FechaFinalPago { get; set; } = string.Empty;
        public decimal NumDiasPagados { get; set; }
        public decimal TotalPercepciones { get; set; }
        public decimal TotalDeducciones { get; set; }
        public decimal TotalOtrosPagos { get; set; }
        public Percepciones Percepciones { get; set; } = new Percepciones();
        public Deducciones Deducciones { get; set; } = new Deducciones();
        public List<OtroPago> OtrosPagos { get; set; } = [];
        public List<Incapacidad> Incapacidades { get; set; } = [];
    }
}
