/*
 * Finds elements in an MSHTML document passed as a plain object, then sets an element's value
 * attribute or clicks it. Each lookup first checks for IHTMLDocument2 and scans the document's all
 * collection.
 */
using mshtml;
using System;
using System.Linq;

namespace CapPerformer.Extensions
{
    class HTMLHelper
    {
        public static void FillField(object doc, string id, string value)
        {
            // When doc is not an IHTMLDocument2, target is null and the next line throws.
            var target = FindElementByID(doc, id);
            target.setAttribute("value", value);
        }

        public static void ClickButton(object doc, string id)
        {
            var target = FindElementByID(doc, id);
            target.click();
        }

        public static IHTMLElement FindElementByID(object doc, string id)
        {
            if (!(doc is IHTMLDocument2))
                return null;
            var document = (IHTMLDocument2)doc;

            var all = document.all.OfType<IHTMLElement>();
            // First throws InvalidOperationException when no element has this id. FindElementByTag
            // returns null in that case.
            return all.Where(n => n != null && n.id != null).Where(e => e.id == id).First();
        }

        public static IHTMLElement FindElementByTag(object doc, string tag)
        {
            if (!(doc is IHTMLDocument2))
                return null;
            var document = (IHTMLDocument2)doc;

            var all = document.all.OfType<IHTMLElement>();
            // The tag is upper-cased before comparison, so "input" matches INPUT.
            return all.Where(n => n != null && n.tagName == tag.ToUpper()).FirstOrDefault();
        }

        private static void ExecuteScript(object doc, string js)
        {
            if (!(doc is IHTMLDocument2))
                return;
            var document = (IHTMLDocument2)doc;

            document.parentWindow.execScript(js);
        }
    }
}
