/*
 * Collects a retention document's totals; ImpRetenidos is created up front, and the decimals start
 * at zero.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class TotalesR
    {
        public ImpRetenidosR ImpRetenidos { get; set; } = new ImpRetenidosR();
        public decimal MontoTotOperacion { get; set; }
        public decimal MontoTotGrav { get; set; }
        public decimal MontoTotExent { get; set; }
        public decimal MontoTotRet { get; set; }
        public decimal UtilidadBimestral { get; set; }
        public decimal ISRCorrespondiente { get; set; }
    }
}
