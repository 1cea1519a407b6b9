/*
 * Is the entry stage, which takes a source folder or a single file plus a destination and yields
 * the parameters stage.
 */
namespace DraleFen.JLectorCfdi.Pdf;

public interface IPathSelectionStage
{
    IParametersSelectionStage CreateFromFolder(string folderPath, string destination);
    IParametersSelectionStage CreateFromFile(string filename, string destination);
}
