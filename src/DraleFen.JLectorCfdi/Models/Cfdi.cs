/*
 * Holds one parsed CFDI as an object graph: the UUID, the EsNomina, EsFacturaGlobal and
 * EsCfdiDeRetenciones flags, the Comprobante, parties, concepts and taxes, status strings, related
 * CFDIs, complements and the source Path. Every string starts empty and every nested part is
 * created up front, so reading Emisor or Conceptos never meets null unless a caller assigns one.
 * GetErrores and Clone depend on the nested parts' own methods.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class Cfdi
    {
        public string UUID { get; set; } = string.Empty;
        public bool EsNomina { get; set; }
        public bool EsFacturaGlobal { get; set; }
        public bool EsCfdiDeRetenciones { get; set; }
        public Comprobante Comprobante { get; set; } = new Comprobante();
        public Emisor Emisor { get; set; } = new Emisor();
        public Receptor Receptor { get; set; } = new Receptor();
        public Conceptos Conceptos { get; set; } = new Conceptos();
        public Impuestos Impuestos { get; set; } = new Impuestos();
        public string Estatus { get; set; } = string.Empty;
        public string EsCancelable { get; set; } = string.Empty;
        public string EstatusCancelacion { get; set; } = string.Empty;
        public CfdiRelacionados CfdiRelacionados { get; set; } = new CfdiRelacionados();
        public ComplementoPagos ComplementoPagos { get; set; } = new ComplementoPagos();
        public ComplementoNomina ComplementoNomina { get; set; } = new ComplementoNomina();
        public InformacionGlobal InformacionGlobal { get; set; } = new InformacionGlobal();
        public Retenciones Retenciones { get; set; } = new Retenciones();
        public string ValidacionEFOS { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;

        public string GetErrores()
        {
            // When Conceptos reports no errors, the joined result is an empty string.
            return string.Join(", ", Conceptos.GetErrores());
        }

        /// <summary>A copy with its own Comprobante, whose amounts can change without touching this CFDI.</summary>
        public Cfdi Clone()
        {
            // MemberwiseClone copies references, so Emisor, Receptor, Conceptos, Impuestos, the
            // related CFDIs and the complements stay shared with the original; only Comprobante is
            // replaced by its own clone.
            var cfdi = (Cfdi)MemberwiseClone();
            cfdi.Comprobante = Comprobante.Clone();
            return cfdi;
        }
    }
}
