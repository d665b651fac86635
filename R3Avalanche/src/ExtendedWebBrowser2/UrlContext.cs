/*
 * Bit flags for a URL's context; each value is a distinct bit, so values combine.
 */
using System;

namespace ExtendedWebBrowser2
{
	[Flags]
	public enum UrlContext
	{
		None = 0x0,
		Unloading = 0x01,
		UserInited = 0x02,
		UserFirstInited = 0x04,
		OverrideKey = 0x08,
		ShowHelp = 0x10,
		HtmlDialog = 0x20,
		FromProxy = 0x40
	}
}
