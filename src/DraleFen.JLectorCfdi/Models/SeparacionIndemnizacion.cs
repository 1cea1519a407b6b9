/*
 * Carries severance payment figures; the amounts and the years-of-service count default to zero.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class SeparacionIndemnizacion
    {
        public decimal TotalPagado { get; set; }
        public int NumAñosServicio { get; set; }
        public decimal UltimoSueldoMensOrd { get; set; }
        public decimal IngresoAcumulable { get; set; }
        public decimal IngresoNoAcumulable { get; set; }
    }
}
