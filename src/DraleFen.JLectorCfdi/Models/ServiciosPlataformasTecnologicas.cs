/*
 * Groups a platform-services complement: version and periodicity strings, a service count and
 * several decimal totals, all defaulting to zero. Servicios is created up front as an empty
 * ServiciosPT, so it is never null on a new instance.
 */
using System;

namespace DraleFen.JLectorCfdi.Models
{
    public class ServiciosPlataformasTecnologicas
    {
        public string Version { get; set; } = string.Empty;
        public string Periodicidad { get; set; } = string.Empty;
        public int NumServ { get; set; }
        public decimal MonTotServSIVA { get; set; }
        public decimal TotalIVATrasladado { get; set; }
        public decimal TotalIVARetenido { get; set; }
        public decimal TotalISRRetenido { get; set; }
        public decimal DifIVAEntregadoPrestServ { get; set; }
        public decimal MonTotalporUsoPlataforma { get; set; }
        public decimal MonTotalContribucionGubernamental { get; set; }
        public ServiciosPT Servicios { get; set; } = new ServiciosPT();
    }
}
