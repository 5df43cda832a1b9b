// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.Highlighting(.Xshd) (not served here): reads an .xshd
// syntax definition; the TextBox stand-in of the editor shows text without colours.
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
    }

    /// <summary>Resolves the definitions that an .xshd file imports.</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private static readonly XNamespace xshd = "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008";

        /// <summary>Reads a SyntaxDefinition document; anything else throws.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            var root = XDocument.Load(reader).Root;
            if (root.Name != xshd + "SyntaxDefinition") throw new XmlException("Not an xshd syntax definition: " + root.Name);
            return new Definition();
        }

        private sealed class Definition : IHighlightingDefinition
        {
        }
    }
}
