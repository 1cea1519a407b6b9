// Stand-in for QuestPDF: the types of QuestPDF.Infrastructure that JCFDI's PDF files name.
namespace QuestPDF.Infrastructure;

/// <summary>A place in the document that takes one piece of content.</summary>
public interface IContainer
{
}

public interface ITableCellContainer : IContainer
{
}

public interface IComponent
{
    void Compose(IContainer container);
}

public interface IDocument
{
    void Compose(IDocumentContainer container);

    DocumentMetadata GetMetadata();
}

public interface IDocumentContainer
{
}

/// <summary>
/// This stub's metadata holds no title, author or other fields, unlike QuestPDF's DocumentMetadata,
/// which carries them.
/// </summary>
public class DocumentMetadata
{
    public static DocumentMetadata Default => new();
}

public enum LicenseType
{
    Community,
    Professional,
    Enterprise
}

public record TextStyle
{
    internal float Size { get; init; } = 10;
}
