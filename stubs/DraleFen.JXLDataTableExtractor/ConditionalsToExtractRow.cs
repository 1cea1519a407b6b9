// Stand-in for the maker's DraleFen.JXLDataTableExtractor: ready-made row conditions.
namespace DraleFen.JXLDataTableExtractor.Helpers;

public static class ConditionalsToExtractRow
{
    public static bool IsNotNullOrEmpty(string value) => !string.IsNullOrEmpty(value);
}
