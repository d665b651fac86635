/*
 * Declares the COM interface IWebBrowserApp for interop. It exposes the Name property as the
 * default member, at DispId 0.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [TypeIdentifier("0002df05-0000-0000-c000-000000000046", "SHDocVw.IWebBrowserApp")]
    [DefaultMember("Name")]
    [ComImport]
    public interface IWebBrowserApp : IWebBrowser
    {
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
