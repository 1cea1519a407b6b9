/*
 * Holds a single decimal amount, defaulting to zero.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class SubsidioAlEmpleo
    {
        public decimal SubsidioCausado { get; set; }
    }
}
