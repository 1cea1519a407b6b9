/*
 * Defines how to read a single CFDI XML file, or a whole folder of them, into T, with cancellation
 * and optional progress.
 */
namespace DraleFen.JLectorCfdi;

public interface ICfdiReader <T>
{
    Task<T> ReadCfdiAsync(string xmlPath, CancellationToken token, IProgress<double>? progress = null); 
    Task<List<T>> ReadFromFolderAsync(string folderPath, CancellationToken token, IProgress<double>? progress = null);
}
