/*
 * Defines a model that applies its formatting and returns an ICfdiFormat, so calls can be chained.
 */
namespace DraleFen.JLectorCfdi.Models;

public interface ICfdiFormat
{
    ICfdiFormat ApplyFormat();
}
