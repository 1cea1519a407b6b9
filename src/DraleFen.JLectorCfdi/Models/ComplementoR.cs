/*
 * Holds a ServiciosPlataformasTecnologicas instance that is created non-null on construction.
 */
namespace DraleFen.JLectorCfdi.Models {
	public class ComplementoR {
		public ServiciosPlataformasTecnologicas ServiciosPlataformasTecnologicas { get; set; } = new ServiciosPlataformasTecnologicas();
	}
}
