/*
 * Holds one related document's UUID, defaulting to an empty string.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class CfdiRelacionado
    {
        public string UUID { get; set; } = string.Empty;
    }
}
