// Stand-in for QuestPDF: the content that the fluent calls build, and its flattening into lines of text.
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal abstract class Element
{
}

internal class Container : Element, ITableCellContainer
{
    public Element? Child { get; set; }

    public int ColumnSpan { get; set; } = 1;
}

internal enum PieceKind
{
    Text,
    PageNumber,
    TotalPages
}

internal sealed record TextPiece(PieceKind Kind, string Text = "");

internal sealed class TextElement : Element
{
    public List<TextPiece> Pieces { get; } = [];
}

internal sealed class ColumnElement : Element
{
    public List<Container> Items { get; } = [];
}

internal sealed class RowElement : Element
{
    public List<Container> Items { get; } = [];
}

internal sealed class TableElement : Element
{
    public int Columns { get; set; }

    public List<Container> Cells { get; } = [];
}

internal sealed class ImageElement(byte[] data) : Element
{
    public byte[] Data { get; } = data;
}

internal sealed class RuleElement : Element
{
}

/// <summary>One line of the page: text pieces, an image or a horizontal rule.</summary>
internal sealed record Line(List<TextPiece> Pieces, byte[]? Image = null, bool Rule = false);

internal static class Flattener
{
    /// <summary>The lines of an element in document order: the cells of a table row and the items of a row share one line.</summary>
    public static IEnumerable<Line> Lines(Element? element) => element switch
    {
        Container container => Lines(container.Child),
        TextElement text => [new Line(text.Pieces)],
        ColumnElement column => column.Items.SelectMany(Lines),
        RowElement row => Merge(row.Items),
        TableElement table => TableRows(table).SelectMany(Merge),
        ImageElement image => [new Line([], image.Data)],
        RuleElement => [new Line([], Rule: true)],
        _ => []
    };

    private static IEnumerable<List<Container>> TableRows(TableElement table)
    {
        List<Container> row = [];
        int span = 0;
        foreach (Container cell in table.Cells)
        {
            row.Add(cell);
            span += cell.ColumnSpan;
            if (span >= table.Columns)
            {
                yield return row;
                row = [];
                span = 0;
            }
        }

        if (row.Count > 0)
            yield return row;
    }

    /// <summary>The images of the parts, then their text on one line.</summary>
    private static IEnumerable<Line> Merge(List<Container> parts)
    {
        List<Line> lines = parts.SelectMany(Lines).ToList();
        foreach (Line line in lines.Where(l => l.Image is not null))
            yield return line;

        List<TextPiece> pieces = [];
        foreach (Line line in lines.Where(l => l.Pieces.Any(p => p.Kind != PieceKind.Text || p.Text.Trim().Length > 0)))
        {
            if (pieces.Count > 0)
                pieces.Add(new TextPiece(PieceKind.Text, "  "));
            pieces.AddRange(line.Pieces);
        }

        if (pieces.Count > 0)
            yield return new Line(pieces);
    }
}
