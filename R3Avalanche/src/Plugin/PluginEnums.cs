using System;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// The type of an app command's or condition's parameter.
	/// </summary>
	[Serializable]
	public enum AppParameterType
	{
		String,
		Integer,
		Boolean,
		Double,
		DateTime,
		TimeSpan,
		Enum,
		Bool = Boolean
	}


	/// <summary>
	/// How an app is started: as a Windows app, or as a web app at its URL.
	/// </summary>
	[Serializable]
	public enum AppStartUpType
	{
		Windows,
		Browser,
		Normal = Windows,
		URL = Browser,
		Web = Browser,
		WebApp = Browser
	}


	/// <summary>
	/// What a web app's domain is mapped to.
	/// </summary>
	[Serializable]
	public enum DomainMappingType
	{
		FileSystem,
		Website,
		UserControl,
		LocalWebServer,
		MapToLocalFileSystemFolder = FileSystem,
		MapToVirtualContentFolder = LocalWebServer,
		BrowserExtensibility = UserControl
	}


	/// <summary>
	/// Whether a phone call was made or received.
	/// </summary>
	[Serializable]
	public enum PhoneCallDirection
	{
		Incoming,
		Outgoing
	}


	/// <summary>
	/// The state of a phone handset during a call.
	/// </summary>
	[Serializable]
	public enum PhoneState
	{
		Idle,
		Ringing,
		InCall,
		Ended
	}
}
