/*
 * Plain data holder with two settable decimal properties, ValorMercado and PrecioAlOtorgarse.
 */
namespace DraleFen.JLectorCfdi.Models;

public class AccionesOTitulos
{
    public decimal ValorMercado { get; set; }
    public decimal PrecioAlOtorgarse { get; set; }
}
