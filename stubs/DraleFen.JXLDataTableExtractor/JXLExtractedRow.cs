// Stand-in for the maker's DraleFen.JXLDataTableExtractor: one extracted worksheet row.
namespace DraleFen.JXLDataTableExtractor.JXLExtractedData;

public class JXLExtractedRow
{
    /// <summary>The cells of the row, by column number ("1", "2"...) or by header text; empty cells are "".</summary>
    public Dictionary<string, string> Columns { get; } = [];
}
