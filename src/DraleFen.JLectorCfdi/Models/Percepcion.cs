/*
 * Holds one payroll perception row with its overtime entries, filled by ReadNomina; HorasExtra is
 * empty when none are listed.
 */
namespace DraleFen.JLectorCfdi.Models;

public class Percepcion
{
    public string TipoPercepcion { get; set; } = string.Empty;
    public string Clave { get; set; } = string.Empty;
    public string Concepto { get; set; } = string.Empty;
    public decimal ImporteGravado { get; set; }
    public decimal ImporteExento { get; set; }
    public List<HorasExtra> HorasExtra { get; set; } = [];
}
