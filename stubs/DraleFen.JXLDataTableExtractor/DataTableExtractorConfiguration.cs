// Stand-in for the maker's DraleFen.JXLDataTableExtractor: reads the indicated worksheet of an .xlsx with EPPlus and
// returns its rows, keyed by column number or header text, keeping the rows whose conditioned columns pass.
using DraleFen.JXLDataTableExtractor.JXLExtractedData;
using OfficeOpenXml;

namespace DraleFen.JXLDataTableExtractor.Configuration;

public class DataTableExtractorConfiguration
{
    private sealed class Column(string key, int index, string header)
    {
        public string Key { get; } = key;
        public int Index { get; set; } = index;
        public string Header { get; } = header;
        public List<Func<string, bool>> Conditions { get; } = [];
    }

    private readonly List<Column> _columns = [];
    private string _workbook = string.Empty;
    private int _worksheet;
    private int _headerSearchRows = 1;
    private int _headerSearchColumns = 1;

    public DataTableExtractorConfiguration Workbook(string path)
    {
        _workbook = path;
        return this;
    }

    /// <summary>The rows and columns where the headers are searched.</summary>
    public DataTableExtractorConfiguration SearchLimits(int rows, int columns)
    {
        _headerSearchRows = rows;
        _headerSearchColumns = columns;
        return this;
    }

    /// <summary>The worksheet to read, counted from 0.</summary>
    public DataTableExtractorConfiguration Worksheet(int index)
    {
        _worksheet = index;
        return this;
    }

    public DataTableExtractorConfiguration ReadOnlyTheIndicatedSheets() => this;

    /// <summary>A column by its number, from 1; its rows start at the first row.</summary>
    public DataTableExtractorConfiguration ColumnIndex(int index)
    {
        _columns.Add(new Column(index.ToString(), index, string.Empty));
        return this;
    }

    /// <summary>A column by its header text; its rows start below the header.</summary>
    public DataTableExtractorConfiguration ColumnHeader(string header)
    {
        _columns.Add(new Column(header, 0, header));
        return this;
    }

    /// <summary>A condition on the cells of the last column added: rows that fail it are left out.</summary>
    public DataTableExtractorConfiguration ConditionToExtractRow(Func<string, bool> condition)
    {
        _columns[^1].Conditions.Add(condition);
        return this;
    }

    public List<JXLExtractedRow> GetExtractedRows()
    {
        using ExcelPackage package = new(new FileInfo(_workbook));
        ExcelWorksheet sheet = package.Workbook.Worksheets[_worksheet];
        List<JXLExtractedRow> rows = [];
        if (sheet.Dimension is null)
            return rows;

        int firstRow = 1;
        foreach (Column column in _columns.Where(c => c.Header.Length > 0))
        {
            (int row, int index) = FindHeader(sheet, column.Header);
            column.Index = index;
            firstRow = Math.Max(firstRow, row + 1);
        }

        for (int row = firstRow; row <= sheet.Dimension.End.Row; row++)
        {
            JXLExtractedRow extracted = new();
            foreach (Column column in _columns)
                extracted.Columns[column.Key] = sheet.Cells[row, column.Index].Text ?? string.Empty;

            if (_columns.All(c => c.Conditions.All(condition => condition(extracted.Columns[c.Key]))))
                rows.Add(extracted);
        }

        return rows;
    }

    private (int Row, int Column) FindHeader(ExcelWorksheet sheet, string header)
    {
        for (int row = 1; row <= _headerSearchRows; row++)
        {
            for (int column = 1; column <= _headerSearchColumns; column++)
            {
                if (string.Equals(sheet.Cells[row, column].Text?.Trim(), header, StringComparison.Ordinal))
                    return (row, column);
            }
        }

        throw new InvalidOperationException($"No se encontró el encabezado \"{header}\" en la hoja.");
    }
}
