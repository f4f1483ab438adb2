/*
 * Merges a diff XML document into a copy of an origin document. Each diff child is matched against
 * same-named children of the corresponding target element, either by an XPath predicate in a match
 * directive or by having equal ordinary attributes. Matched elements are added to, deleted,
 * replaced or merged recursively according to an op directive. Unmatched ones are inserted unless
 * marked ignore. Prefixes for the XPath lookups come from the diff's namespaces, and all directive
 * attributes are stripped from the result at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Cyronor.Base.Tools
{
    public class XmlMerge
    {
        /// <summary>
        /// Namespace of the directive attributes match, op and ignore; attributes in it never take
        /// part in attribute matching and are removed from the result.
        /// </summary>
        private const string FtsUri = "http://xmlmerge.example/ns/xmlmerge";
        /// <summary>
        /// Prefix registered for namespaces the diff declares without a prefix, because XPath needs
        /// a prefix to name them.
        /// </summary>
        private const string DefaultNamespace = "default";

        public XDocument Run(XDocument origin, XDocument diff)
        {
            // Works on a copy, so origin is left unchanged; the diff itself can lose delete
            // elements during insertion.
            var target = new XDocument(origin);
            var targetRoot = target.Root;
            var diffRoot = diff.Root;
            var targetNamespaceManager = new XmlNamespaceManager(new NameTable());
            var startTuples = CollectNamespaces(diffRoot);
            foreach (var (ns, nsUri) in startTuples)
            {
                targetNamespaceManager.AddNamespace(ns ?? DefaultNamespace, nsUri);
            }

            // Target and diff roots are paired without comparing their names.
            RecMerge(targetRoot, diffRoot, targetNamespaceManager);
            // Runs last, after all inserts, so directives copied in from the diff are cleared too.
            RemoveFtsAttributes(targetRoot);
            return target;
        }

        private static void RemoveFtsAttributes(XElement xElement)
        {
            // Copied to an array because removing attributes while enumerating them would break
            // the enumeration.
            foreach (var attrib in xElement.Attributes().ToArray())
            {
                if (attrib.Name.Namespace == FtsUri)
                {
                    attrib.Remove();
                }
            }

            foreach (var child in xElement.Elements())
            {
                RemoveFtsAttributes(child);
            }
        }

        private static void RecMerge(XElement targetRoot, XElement diffRoot, XmlNamespaceManager namespaces)
        {
            // A diff element without child elements is a leaf: its text replaces the target's
            // whole content, child elements included. For example, diff <port>8080</port> matched
            // to target <port>80</port> gives 8080.
            if (diffRoot.Elements().ToArray().Length == 0)
            {
                targetRoot.Value = diffRoot.Value;
                return;
            }

            // iterate over all children; copied to an array because a delete child that matches
            // nothing removes itself from the diff
            foreach (var diffChild in diffRoot.Elements().ToArray())
            {
                // check for FTS directives
                var matchExpr = diffChild.Attribute(XName.Get("match", FtsUri));
                var operation = diffChild.Attribute(XName.Get("op", FtsUri));
                // A missing op is treated as the empty string, which means a recursive merge.
                var operationValue = operation?.Value ?? "";

                // Matches are evaluated against direct children of the current target element
                // only.
                var matchingChildren = SelectChildren(namespaces, diffChild, targetRoot, matchExpr?.Value).ToArray();

                if (matchingChildren.Length == 0)
                {
                    // nothing found to merge with
                    if (operationValue == "replace")
                    {
                        throw new Exception("XMLMerge: replace - no such child");
                    }

                    // not found, add unless it is marked as ignored
                    if (diffChild.Attribute(XName.Get("ignore", FtsUri)) == null)
                    {
                        InsertTree(targetRoot, diffChild);
                    }
                    continue;
                }

                switch (operationValue)
                {
                    case "add":
                        // Appends even though matches exist, so the target ends up with another
                        // sibling with the same name.
                        targetRoot.Add(diffChild);
                        break;
                    case "delete":
                        // Every match is removed, not just the first.
                        foreach (var it in matchingChildren)
                        {
                            it.Remove();
                        }
                        break;
                    case "replace":
                        // Replace requires exactly one match; zero matches is rejected earlier.
                        if (matchingChildren.Length > 1)
                            throw new Exception("Too many children for replace");
                        matchingChildren[0].ReplaceWith(diffChild);
                        break;
                    case "":
                        // One diff element merges into every match, so a single entry can update
                        // several target siblings.
                        foreach (var it in matchingChildren)
                        {
                            RecMerge(it, diffChild, namespaces);
                        }
                        break;

                    default:
                        // Any other op value aborts the whole merge.
                        throw new Exception($"Unknown fts:op {operation}");
                }
            }
        }

        /// <summary>
        /// Prepares a subtree being inserted because nothing in the target matched. Nothing beneath
        /// it can exist in the target either, so replace fails anywhere in it, and delete elements
        /// are dropped from the subtree.
        /// </summary>
        private static void ProcessChilds(XElement it)
        {
            var operation = it.Attribute(XName.Get("op", FtsUri));
            var operationValue = operation?.Value ?? "";

            if (operationValue == "replace")
            {
                throw new Exception("Replace: No such child");
            }

            if (operationValue == "delete")
            {
                it.Remove();
                return;
            }

            // Copied to an array because a delete child removes itself during the loop.
            foreach (var xElement in it.Elements().ToArray())
            {
                ProcessChilds(xElement);
            }
        }

        private static void InsertTree(XElement targetRoot, XElement it)
        {
            ProcessChilds(it);
            // A delete child that matched nothing has removed itself and adds nothing.
            if (it.Parent != null)
                targetRoot.Add(it);
        }

        private static IEnumerable<XElement> SelectChildren(XmlNamespaceManager namespaces, XElement it, XElement targetRoot, string matchAttr)
        {
            // Builds "prefix:local[match]" using the prefix registered for the diff element's
            // namespace URI. For an element in a namespace registered as p with match "@id='1'",
            // this gives p:server[@id='1'], so target prefixes do not matter, only URIs.
            var xpath = $"{namespaces.LookupPrefix(it.Name.NamespaceName)}:{it.Name.LocalName}{(matchAttr != null ? $"[{matchAttr}]" : "")}";

            var children = targetRoot.XPathSelectElements(xpath, namespaces);

            // only match attribs if there is no match expression
            if (it.Attribute(XName.Get("match", FtsUri)) != null)
            {
                return children;
            }

            // Without a match expression, attributes must agree in both directions, so diff <item
            // id="1"/> matches target <item id="1"/> but not <item id="1" x="2"/>.
            return children.Where(elem => AttributesMatch(it, elem));
        }

        private static bool AttributesMatch(XElement src, XElement target)
        {
            return _AttributesMatch(src, target) && _AttributesMatch(target, src);
        }

        private static bool _AttributesMatch(XElement src, XElement target)
        {
            // Lists non-directive attributes of src that are missing from target or have a
            // different value.
            var notMatching = from it in src.Attributes()
                              where it.Name.Namespace != FtsUri
                              select (it, target.Attribute(it.Name))
                into x
                              where x.Item2 == null || x.it.Value != x.Item2.Value
                              select x;

            return !notMatching.Any();
        }

        /// <summary>
        /// Collects, recursively over elements only, each element's namespace URI with the prefix
        /// in scope for it; attribute namespaces are not gathered. Equal pairs collapse because
        /// tuples compare by value, and a default namespace gives a null prefix.
        /// </summary>
        private static HashSet<Tuple<string, string>> CollectNamespaces(XElement e)
        {
            var result = new HashSet<Tuple<string, string>>();
            var elementNamespace = e.Name.Namespace;
            var rootPrefix = e.GetPrefixOfNamespace(elementNamespace);
            var rootNamespaceName = elementNamespace.NamespaceName;

            // ReSharper disable once AssignNullToNotNullAttribute
            result.Add(Tuple.Create(rootPrefix, rootNamespaceName));
            foreach (var xElement in e.Elements())
            {
                // for all prefixes
                result.UnionWith(CollectNamespaces(xElement));
            }

            return result;
        }
    }
}
