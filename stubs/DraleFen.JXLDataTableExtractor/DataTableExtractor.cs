// Stand-in for the maker's DraleFen.JXLDataTableExtractor: the entry of its fluent configuration.
using DraleFen.JXLDataTableExtractor.Configuration;

namespace DraleFen.JXLDataTableExtractor;

public static class DataTableExtractor
{
    public static DataTableExtractorConfiguration Configure() => new();
}
