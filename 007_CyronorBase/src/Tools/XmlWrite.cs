/*
 * Returns a copy of a document in which the text of every element selected by an XPath is
 * replaced. The prefix ftsdef is bound to the root's default namespace so the expression can name
 * unprefixed elements. Each direct text node of a selected element becomes the replacement, while
 * other child nodes stay in place.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Cyronor.Base.Tools
{
    public class XmlWrite
    {
        public XDocument Run(XDocument origin, string xpath, string replacement)
        {
            XDocument target = new XDocument(origin);
            if (target.Root is null)
            {
                // A document without a root is returned as an unchanged copy.
                return target;
            }

            var defaultNamespace = target.Root.GetDefaultNamespace();
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            namespaceManager.AddNamespace("ftsdef", defaultNamespace.NamespaceName);
            var selected = target.XPathSelectElements(xpath, namespaceManager);
            foreach (var xElement in selected)
            {
                var newNodes = new List<XNode>();
                foreach (var node in xElement.Nodes())
                {
                    // Each text node is replaced on its own, so <a>x<b/>y</a> becomes
                    // <a>R<b/>R</a>; an element with no text child gets no text, and CDATA nodes
                    // are kept because their node type differs.
                    newNodes.Add(node.NodeType == XmlNodeType.Text ? new XText(replacement) : node);
                }
                xElement.ReplaceNodes(newNodes);
            }

            return target;
        }
    }
}
