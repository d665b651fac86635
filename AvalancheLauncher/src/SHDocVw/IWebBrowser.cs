using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// Base browser interface of IWebBrowserApp, declared for COM interop like the interfaces beside
    /// it; no member of it is called.
    /// </summary>
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    [TypeIdentifier("eab22ac3-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.IWebBrowser")]
    [ComImport]
    public interface IWebBrowser
    {
    }
}
