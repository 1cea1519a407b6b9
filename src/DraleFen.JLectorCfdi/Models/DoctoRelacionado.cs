/*
 * Holds one document settled by a payment, with its balances and transferred or withheld taxes, as
 * read by ReadPagos.
 */
namespace DraleFen.JLectorCfdi.Models;

public class DoctoRelacionado
{
    public string IdDocumento { get; set; } = string.Empty;
    public string Serie { get; set; } = string.Empty;
    public string Folio { get; set; } = string.Empty;
    /// <summary>
    /// Rounded by the reader, then truncated to int by a cast.
    /// </summary>
    public int NumParcialidad { get; set; }
    public decimal ImpSaldoAnt { get; set; }
    public decimal ImpPagado { get; set; }
    public decimal ImpSaldoInsoluto { get; set; }
    public string ObjetoImpDR { get; set; } = string.Empty;
    public ImpuestosDR ImpuestosDR { get; set; } = new();
}
