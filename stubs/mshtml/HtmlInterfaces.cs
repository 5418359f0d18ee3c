// Plain stand-in for the browser engine's mshtml interfaces (a host's interop assembly, not
// served here): only the members HTMLHelper calls. Nothing here implements them.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }

        IHTMLWindow2 parentWindow { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLElement
    {
        string id { get; }

        string tagName { get; }

        void click();

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language = "JScript");
    }
}
