/*
 * Defines a managed CFDI record with its UUID, date, total and status fields, plus a relation
 * entry linking one record to another UUID by relation type.
 */
using System;

namespace DraleFen.JDescarga.Domain.Entities;

public class ManagedJCfdi
{
    public long ManagedJCfdiId { get; set; }
    public string UUID { get; set; }
    public string ER { get; set; }
    /// <summary>
    /// DateOnly keeps the calendar day with no time of day.
    /// </summary>
    public DateOnly Fecha { get; set; }
    public decimal Total { get; set; }
    public string Estatus { get; set; }
    public string EsCancelable { get; set; }
    public string EstatusCancelacion { get; set; }
    public short ValidacionEFOS { get; set; }
}

public class RelacionCfdi
{
    public long ManagedJCfdiId { get; set; }
    public ManagedJCfdi ManagedJCfdi { get; set; }
    public string TipoRelacion { get; set; }
    public string UuidRelacionado { get; set; }
}
