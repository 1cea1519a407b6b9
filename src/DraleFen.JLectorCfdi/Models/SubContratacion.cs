/*
 * Pairs an RFC string with a time-percentage decimal.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class SubContratacion
    {
        public string RfcLabora { get; set; } = string.Empty;
        public decimal PorcentajeTiempo { get; set; }
    }
}
