/*
 * Keeps related CFDIs in insertion order under one TipoRelacion and lets callers enumerate them
 * directly. Add keeps duplicates, and GetCfdiRelacionados returns the live list, so changes made
 * through it also show up in enumeration and in the joined text.
 */
using System.Collections;

namespace DraleFen.JLectorCfdi.Models
{
    public class CfdiRelacionados : IEnumerable<CfdiRelacionado>
    {
        public string TipoRelacion { get; set; } = string.Empty;
        private readonly List<CfdiRelacionado> _cfdiRelacionados = [];
        
        public void Add(CfdiRelacionado cfdiRelacionado)
        {
            _cfdiRelacionados.Add(cfdiRelacionado);
        }

        public List<CfdiRelacionado> GetCfdiRelacionados()
        {
            return _cfdiRelacionados;
        }

        public string GetUUIDRelacionados()
        {
            // Two entries with UUIDs A and B give "A, B"; no entries give an empty string.
            return string.Join(", ", _cfdiRelacionados.Select(r => r.UUID));
        }

        public IEnumerator<CfdiRelacionado> GetEnumerator()
        {
            return _cfdiRelacionados.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
