// Stand-in for Microsoft.mshtml, the interop assembly of the system's HTML renderer: the script
// window members that BrowserAppWindow sets a popup's opener with. The renderer is not rebuilt, so
// no browser window object implements this interface and the cast to it fails.
namespace mshtml
{
    /// <summary>
    /// A page's script window.
    /// </summary>
    public interface IHTMLWindow2
    {
        /// <summary>
        /// The window itself, as scripts reach it.
        /// </summary>
        IHTMLWindow2 window { get; }

        /// <summary>
        /// The window that opened this one.
        /// </summary>
        object opener { get; set; }

        /// <summary>
        /// The window itself.
        /// </summary>
        IHTMLWindow2 self { get; }
    }
}
