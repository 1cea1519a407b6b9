/*
 * Describes a retention document: header values, the issue date and certificate fields, plus child
 * objects for related CFDIs, issuer, receiver, period, totals and complement. Strings start as
 * empty and each child object is created up front, so a new instance has no null strings or
 * children among these properties; FechaExp defaults to DateTime.MinValue.
 */
using System;

namespace DraleFen.JLectorCfdi.Models
{
    public class Retenciones
    {
        public string Version { get; set; } = string.Empty;
        public string FolioInt { get; set; } = string.Empty;
        public DateTime FechaExp { get; set; }
        public string Sello { get; set; } = string.Empty;
        public string NoCertificado { get; set; } = string.Empty;
        public string Certificado { get; set; } = string.Empty;
        public string LugarExpRetenc { get; set; } = string.Empty;
        public string CveRetenc { get; set; } = string.Empty;
        public string DescRetenc { get; set; } = string.Empty;
        public CfdiRetenRelacionados CfdiRetenRelacionados { get; set; } = new CfdiRetenRelacionados();
        public EmisorR Emisor { get; set; } = new EmisorR();
        public ReceptorR Receptor { get; set; } = new ReceptorR();
        public PeriodoR Periodo { get; set; } = new PeriodoR();
        public TotalesR Totales { get; set; } = new TotalesR();
        public ComplementoR Complemento { get; set; } = new ComplementoR();
    }
}
