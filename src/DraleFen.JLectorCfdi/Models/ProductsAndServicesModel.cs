/*
 * Declares an internal class that has no members.
 */
namespace DraleFen.JLectorCfdi.Models;
internal class ProductsAndServicesModel
{
}
