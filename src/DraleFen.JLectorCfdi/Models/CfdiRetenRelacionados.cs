/*
 * Pairs one relation type with a single UUID, both defaulting to empty strings.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class CfdiRetenRelacionados
    {
        public string TipoRelacion { get; set; } = string.Empty;
        public string UUID { get; set; } = string.Empty;
    }
}
