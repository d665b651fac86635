/*
 * Declares the COM browser interface IWebBrowser2 for interop: a Navigate call, the Container
 * property and the default Name property. The runtime dispatches each member through its DispId.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// TypeIdentifier lets the runtime treat this local declaration as equivalent to the same-named
    /// interface from another assembly.
    /// </summary>
    [TypeIdentifier("eab22ac3-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.IWebBrowser2")]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComImport]
    [DefaultMember("Name")]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        /// <summary>
        /// The optional arguments are passed by reference as VARIANTs, so callers supply object
        /// variables, which may hold Missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void Navigate([In][MarshalAs(UnmanagedType.BStr)] string URL, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Flags, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PostData, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Headers);

        [DispId(202)]
        object Container
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(202)]
            get;
        }

        /// <summary>
        /// Redeclares the default member (DispId 0) from the base interface.
        /// </summary>
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }
    }
}
