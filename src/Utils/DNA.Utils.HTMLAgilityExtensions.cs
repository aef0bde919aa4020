/*
 * HtmlAgilityPack helpers for finding descendants by an attribute substring and for reading a link
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace DNA.Utils {
    public static class HTMLAgilityExtensions {
        public static List<HtmlNode> GetElementsByClassName(this HtmlNode ele,string className, string elementTag = "div", string attribute = "class") {
            // Matching is by substring, so the class name "item" also matches an element whose
            // class is "item-header".
            return (from d in ele.Descendants(elementTag) where d.Attributes.Contains(attribute) && d.Attributes[attribute].Value.Contains(className) select d).ToList();
        }
        public static String href(this HtmlNode ele, string attr = "href") {
            return ele.Attributes[attr].Value.ToString();
        }
    }
}
