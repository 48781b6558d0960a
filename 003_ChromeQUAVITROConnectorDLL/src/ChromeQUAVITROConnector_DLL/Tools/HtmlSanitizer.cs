using System;
using System.Linq;
using HtmlAgilityPack;

namespace ChromeQUAVITROConnector_DLL.Tools
{
    /// <summary>
    /// Cleans the HTML received from the page before the signing dialog shows it: no script,
    /// embedded frame or object, no event handler attribute and no script URL.
    /// </summary>
    public static class HtmlSanitizer
    {
        private static readonly string[] ElementsInterdits = { "script", "iframe", "frame", "frameset", "object", "embed", "applet", "meta", "link", "base" };

        public static string Sanitize(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            foreach (HtmlNode node in doc.DocumentNode.Descendants().ToList())
            {
                if (ElementsInterdits.Contains(node.Name.ToLowerInvariant()))
                {
                    node.Remove();
                    continue;
                }
                foreach (HtmlAttribute att in node.Attributes.ToList())
                {
                    string valeur = HtmlEntity.DeEntitize(att.Value ?? "").Trim().ToLowerInvariant();
                    if (att.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase)
                        || valeur.StartsWith("javascript:") || valeur.StartsWith("vbscript:"))
                        att.Remove();
                }
            }
            return doc.DocumentNode.OuterHtml;
        }
    }
}
