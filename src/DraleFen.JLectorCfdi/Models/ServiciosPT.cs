/*
 * Has no members; it is referenced by ServiciosPlataformasTecnologicas.Servicios.
 */
namespace DraleFen.JLectorCfdi.Models
{
    public class ServiciosPT
    {
    }
}
