/*
 * One document-level traslado line; AddImpuestosDRTrasladosDRData copies each property into the
 * matching tax column.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class TrasladoDR
    {
        public string ImpuestoDR { get; set; } = string.Empty;
        public string TipoFactorDR { get; set; } = string.Empty;
        public decimal BaseDR { get; set; }
        public decimal TasaOCuotaDR { get; set; }
        public decimal ImporteDR { get; set; }
    }
}
