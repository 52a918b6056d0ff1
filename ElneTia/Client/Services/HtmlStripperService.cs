/*
 * Turns HTML into plain text. Input with paragraphs goes through two sanitize passes: the first
 * keeps p elements and their class attribute, then a blank line is appended after each paragraph
 * and the text is reparsed; the second pass strips every element. Input without paragraphs has its
 * line-break tags turned into newlines before one pass. Each pass removes non-whitelisted elements
 * and keeps their children in place, drops elements left empty, and decodes entities in the text
 * it returns.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Services
{
    public class HtmlStripperService : ITextService
    {
        private const string RemovableNode = "removeablenode";

        /// <summary>
        /// These are matched as literal, case-sensitive text, so forms such as "&lt;BR&gt;" stay
        /// elements and are later removed as empty elements, giving no newline.
        /// </summary>
        private static readonly string[] LineBreaks = new[] {"<br>", "<br/>", "<br />", "</br>",};

        /// <summary>
        /// Inserting the grandchildren after the child in reverse order keeps their order: for a,
        /// b, c it inserts c, then b, then a, giving child, a, b, c before the child itself is
        /// removed.
        /// </summary>
        private static HtmlNode RemoveChild(HtmlNode parent, HtmlNode child, bool keepGrandChildren)
        {
            if (keepGrandChildren)
            {
                var grandChildren = (child.ChildNodes ?? Enumerable.Empty<HtmlNode>()).Where(x => x.Name != RemovableNode).ToArray();
                for (var i = grandChildren.Length - 1; i >= 0; i--)
                {
                    parent.InsertAfter(grandChildren[i], child);
                }
            }
            parent.RemoveChild(child);
            return child;
        }

        private void RemoveChildNodes(HtmlNode parentNode)
        {
            // Children are handled before their parent, so nested marked elements are already
            // unwrapped when the parent's own marked children are removed.
            parentNode.ChildNodes.ForEach(RemoveChildNodes);
            // ToList copies the matching children first, because removing them changes the
            // collection being searched.
            parentNode.ChildNodes.Where(x => x.Name == RemovableNode).ToList().ForEach(x => { RemoveChild(x.ParentNode, x, true); });
        }

        public string StripHtml(string input)
        {
            // Null, empty or whitespace-only input gives null rather than an empty string.
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            var doc = new HtmlDocument { OptionWriteEmptyNodes = true };
            doc.LoadHtml(input);

            // Trace of the paragraph path: "<p>Hi <b>there</b></p><p>x</p>" becomes "<p>Hi
            // there</p>\n\n<p>x</p>\n\n" after the first pass, and the second pass returns "Hi
            // there\n\nx".
            if (doc.DocumentNode.Descendants("p").Any())
            {
                // Sanitize will remove the created paragraph classes on the inputted text.
                // Since Html Agility will reformat a document, the only way to get the class back is to use
                // a whitelist. 
                doc.LoadHtml(Sanitize(doc, true, new Dictionary<string, string[]>
                {
                    {"p", new[] {"class" } }
                }).Replace("</p>", "</p>\n\n"));
            }
            else
            {
                // The replacement works on the raw input string, so the newlines exist as text
                // before the document is parsed.
                doc.LoadHtml(LineBreaks.Aggregate(input, (s, br) => s.Replace(br, "\n")));
            }

            // The empty whitelist makes every element removable, so only text and the inserted
            // newlines remain.
            return Sanitize(doc, false, new Dictionary<string, string[]>());
        }

        private string Sanitize(HtmlDocument document, bool cleanUp, Dictionary<string, string[]> whiteList)
        {
            // Only the first paragraph pass removes whitespace-only text nodes, so gaps between
            // tags do not add to the blank lines appended after each paragraph.
            if (cleanUp) { CleanUp(document.DocumentNode); }
            // A fresh list for each pass means marking starts over every time a document is
            // sanitized.
            SanitizeNode(document.DocumentNode, new List<string>(), whiteList);

            // Marked elements are unwrapped only after the whole tree has been sanitized, so
            // renaming never disturbs the walk above.
            RemoveChildNodes(document.DocumentNode);

            // Decoded last so entities like &amp; become plain characters in the returned text.
            return WebUtility.HtmlDecode(document.DocumentNode.WriteContentTo().Trim());
        }

        private void CleanUp(HtmlNode node)
        {
            // ToArray takes a copy because node.Remove changes the parent's child list during the
            // loop.
            foreach (var childNode in node.ChildNodes.ToArray())
            {
                this.CleanUp(childNode);
            }

            if (HtmlNodeType.Text == node.NodeType && string.IsNullOrWhiteSpace(node.InnerHtml))
            {
                node.Remove();
            }

            return;
        }

        private void SanitizeChildren(HtmlNode node, List<string> deletableNodeNames, Dictionary<string, string[]> whitelist)
        {
            if (!node.HasChildNodes) { return; }

            foreach (var childNode in node.ChildNodes.ToArray())
            {
                SanitizeNode(childNode, deletableNodeNames, whitelist);
            }
            // An element that had children but lost all of them during sanitizing is removed; an
            // element with no children at the start is left to the checks in SanitizeNode.
            if (!node.HasChildNodes)
            {
                node.Remove();
            }
        }

        private void SanitizeNode(HtmlNode node, List<string> deletableNodeNames, Dictionary<string, string[]> whitelist)
        {
            if (HtmlNodeType.Element == node.NodeType)
            {
                if (whitelist.ContainsKey(node.Name))
                {
                    if (node.HasAttributes)
                    {
                        var allowedAttributes = whitelist.ContainsKey(node.Name) ? whitelist[node.Name] : new string[] { };
                        // ToList copies the unwanted attributes, because removing them while
                        // enumerating node.Attributes would change that collection.
                        foreach (var attribute in node.Attributes.Where(x => !allowedAttributes.Contains(x.Name)).ToList())
                        {
                            node.Attributes.Remove(attribute);
                        }
                    }
                }
                else
                {
                    if (!deletableNodeNames.Contains(node.Name))
                    {
                        // An element whose content is empty or only whitespace, such as an img or
                        // a br, is dropped outright together with its subtree instead of being
                        // marked.
                        if (string.IsNullOrWhiteSpace(node.InnerHtml))
                        {
                            node.Remove();
                            return;
                        }
                        // Renaming marks the element for unwrapping; its children are kept and
                        // later moved up to its parent by RemoveChildNodes.
                        node.Name = RemovableNode;
                        deletableNodeNames.Add(node.Name);
                    }
                }
            }
            SanitizeChildren(node, deletableNodeNames, whitelist);
        }
    }
}
