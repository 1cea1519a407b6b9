// Stand-in for QuestPDF: the fluent calls of QuestPDF.Fluent that JCFDI's PDF files make. Each handler runs when it
// is called; layout calls (sizes, padding, borders, colours, alignment) are accepted and change nothing.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// The calls record a tree of elements that GeneratePdf hands to PdfWriter; giving a container a
/// second child silently replaces the first, where QuestPDF throws a DocumentComposeException.
/// </summary>
public static class ContainerExtensions
{
    private static Container Self(IContainer container) => (Container)container;

    private static T Set<T>(IContainer container, T element) where T : Element
    {
        Self(container).Child = element;
        return element;
    }

    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        TextElement element = Set(container, new TextElement());
        element.Pieces.Add(new TextPiece(PieceKind.Text, text ?? string.Empty));
        return new TextBlockDescriptor();
    }

    public static void Text(this IContainer container, Action<TextDescriptor> content)
        => content(new TextDescriptor(Set(container, new TextElement())));

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static void Component(this IContainer container, IComponent component) => component.Compose(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        => handler(new ColumnDescriptor(Set(container, new ColumnElement())));

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
        => handler(new RowDescriptor(Set(container, new RowElement())));

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
        => handler(new TableDescriptor(Set(container, new TableElement())));

    public static ImageDescriptor Image(this IContainer container, byte[] imageData)
    {
        Set(container, new ImageElement(imageData));
        return new ImageDescriptor();
    }

    public static LineDescriptor LineHorizontal(this IContainer container, float size)
    {
        Set(container, new RuleElement());
        return new LineDescriptor();
    }

    /// <summary>When the condition is false the content goes to a container that is never drawn.</summary>
    public static IContainer ShowIf(this IContainer container, bool condition) => condition ? container : new Container();

    /// <summary>
    /// ShowOnce and ShowEntire pass the container through unchanged, so content is neither limited
    /// to its first page nor moved whole to the next page as QuestPDF does.
    /// </summary>
    public static IContainer ShowOnce(this IContainer container) => container;

    public static IContainer ShowEntire(this IContainer container) => container;

    /// <summary>
    /// Container text styles are dropped, and only the size from the page's DefaultTextStyle
    /// reaches the font, so styles that QuestPDF passes down to children have no effect.
    /// </summary>
    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) => container;

    public static IContainer Height(this IContainer container, float value) => container;

    public static IContainer Border(this IContainer container, float value) => container;

    public static IContainer BorderBottom(this IContainer container, float value) => container;

    public static IContainer BorderColor(this IContainer container, string color) => container;

    public static IContainer Background(this IContainer container, string color) => container;

    public static IContainer PaddingTop(this IContainer container, float value) => container;

    public static IContainer PaddingBottom(this IContainer container, float value) => container;

    public static IContainer PaddingLeft(this IContainer container, float value) => container;

    public static IContainer PaddingRight(this IContainer container, float value) => container;

    public static IContainer AlignMiddle(this IContainer container) => container;

    public static IContainer AlignCenter(this IContainer container) => container;

    public static IContainer AlignRight(this IContainer container) => container;

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((Container)cell).ColumnSpan = (int)columns;
        return cell;
    }
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };

    public static TextStyle FontColor(this TextStyle style, string color) => style;

    public static TextStyle Medium(this TextStyle style) => style;
}

public class TextBlockDescriptor
{
    /// <summary>
    /// Bold and FontSize on text blocks and spans change nothing, unlike QuestPDF.
    /// </summary>
    public TextBlockDescriptor Bold() => this;

    public TextBlockDescriptor FontSize(float size) => this;
}

public class TextSpanDescriptor
{
    public TextSpanDescriptor Bold() => this;

    public TextSpanDescriptor FontSize(float size) => this;
}

public class TextDescriptor
{
    private readonly TextElement _element;

    internal TextDescriptor(TextElement element) => _element = element;

    private TextSpanDescriptor Add(PieceKind kind, string text = "")
    {
        _element.Pieces.Add(new TextPiece(kind, text));
        return new TextSpanDescriptor();
    }

    public TextSpanDescriptor Span(string? text) => Add(PieceKind.Text, text ?? string.Empty);

    public TextSpanDescriptor CurrentPageNumber() => Add(PieceKind.PageNumber);

    public TextSpanDescriptor TotalPages() => Add(PieceKind.TotalPages);
}

public class ColumnDescriptor
{
    private readonly ColumnElement _column;

    internal ColumnDescriptor(ColumnElement column) => _column = column;

    public IContainer Item()
    {
        Container item = new();
        _column.Items.Add(item);
        return item;
    }
}

public class RowDescriptor
{
    private readonly RowElement _row;

    internal RowDescriptor(RowElement row) => _row = row;

    public IContainer RelativeItem(float size = 1)
    {
        Container item = new();
        _row.Items.Add(item);
        return item;
    }
}

public class TableDescriptor
{
    private readonly TableElement _table;

    internal TableDescriptor(TableElement table) => _table = table;

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        => handler(new TableColumnsDefinitionDescriptor(_table));

    /// <summary>
    /// Header cells are added to the table like any other cells, so they print once at the top
    /// instead of repeating on each page the table spans, as QuestPDF headers do.
    /// </summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(_table));

    public ITableCellContainer Cell() => new TableCellDescriptor(_table).Cell();
}

public class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void RelativeColumn(float size = 1) => _table.Columns++;
}

public class TableCellDescriptor
{
    private readonly TableElement _table;

    internal TableCellDescriptor(TableElement table) => _table = table;

    public ITableCellContainer Cell()
    {
        Container cell = new();
        _table.Cells.Add(cell);
        return cell;
    }
}

public class ImageDescriptor
{
    public ImageDescriptor FitArea() => this;
}

public class LineDescriptor
{
    public LineDescriptor LineColor(string color) => this;
}

public class PageDescriptor
{
    internal float MarginSize { get; private set; }

    internal TextStyle Style { get; private set; } = new();

    internal Container HeaderContainer { get; } = new();

    internal Container ContentContainer { get; } = new();

    internal Container FooterContainer { get; } = new();

    public void Margin(float value) => MarginSize = value;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);

    public IContainer Header() => HeaderContainer;

    public IContainer Content() => ContentContainer;

    public IContainer Footer() => FooterContainer;
}

public static class DocumentContainerExtensions
{
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        PageDescriptor page = new();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }
}

internal sealed class DocumentContainer : IDocumentContainer
{
    public List<PageDescriptor> Pages { get; } = [];
}

public static class GenerateExtensions
{
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        DocumentContainer container = new();
        document.Compose(container);
        PdfWriter.Write(container.Pages, filePath);
    }
}
