/*
 * Is the stage returned once paths are chosen. It sets XML copying through a chained call, exposes
 * the CFDIs it read, and reads or runs them with progress and cancellation.
 */
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Pdf;

public interface IParametersSelectionStage
{
    IReadOnlyList<Cfdi> Cfdis { get; }

    IParametersSelectionStage CopyXml(bool copyXml = true);

    Task<IReadOnlyList<Cfdi>> ReadCfdisAsync(CancellationToken token = default, IProgress<double>? progress = null);

    Task RunAsync(IProgress<double>? progress = null, Action<string>? actualProcess = null, CancellationToken token = default);
}
