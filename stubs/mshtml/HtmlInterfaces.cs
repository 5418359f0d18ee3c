// Stand-in for the browser engine's mshtml interop assembly (not served here): only the members
// HTMLHelper calls, each interface with the engine's COM identity, so on Windows the document of
// the WebBrowser casts to them and the calls go by name through IDispatch. Nothing here
// implements them.
using System.Collections;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }

        IHTMLWindow2 parentWindow { get; }
    }

    [ComImport, Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection : IEnumerable
    {
        // DISPID_NEWENUM: the collection's enumerator.
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        string id { get; }

        string tagName { get; }

        void click();

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    [ComImport, Guid("332C4427-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLWindow2
    {
        object execScript(string code, string language = "JScript");
    }
}
