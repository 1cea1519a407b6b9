/*
 * Defines a single asynchronous operation that writes one Cfdi to the given file name.
 */
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Pdf;

public interface IPdfCreator
{
    Task CreatePdfAsync(Cfdi cfdi, string filename);
}
