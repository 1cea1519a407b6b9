/*
 * Holds a payments complement: version, Totales and a Pago list that foreach can walk through the
 * class itself. GetPagosConcatenados flattens every related document of every payment into one
 * string, and GetTotalPagos sums each Pago.Monto, giving 0 when there are no payments.
 */
using System.Collections;

namespace DraleFen.JLectorCfdi.Models
{
    public class ComplementoPagos : IEnumerable<Pago>
    {
        public string Version { get; set; } = string.Empty;
        public List<Pago> Pagos { get; set; } = [];
        public Totales Totales { get; set; } = new Totales();

        public IEnumerator<Pago> GetEnumerator()
        { 
            return Pagos.GetEnumerator();
        }

        public string GetPagosConcatenados()
        {
            System.Text.StringBuilder sb = new();
            Pagos.ForEach(pago => {
                foreach (DoctoRelacionado dr in pago.DocumentosRelacionados)
                {
                    sb.Append($"UUID:{dr.IdDocumento}, ");
                    sb.Append($"Serie:{dr.Serie}, ");
                    sb.Append($"Folio:{dr.Folio}, ");
                    sb.Append($"Parcialidad:{dr.NumParcialidad}, ");
                    sb.Append($"SaldoAnterior:{dr.ImpSaldoAnt}, ");
                    sb.Append($"Pagado:{dr.ImpPagado}, ");
                    // Every document block ends with ||, so the output also ends with ||, and with
                    // no documents the result is an empty string.
                    sb.Append($"SaldoInsoluto:{dr.ImpSaldoInsoluto}||");
                }
            });

            return sb.ToString();
        }

        public decimal GetTotalPagos()
        {
            return Pagos.Sum(p => p.Monto);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
