using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	///     Exception type for use by application developers who wish to embed Avalanche specific semantics
	///     into the <see cref="System.Exception"/> pipeline.
	/// </summary>
	[Serializable]
	public class PluginDeveloperException : Exception
	{
		public PluginDeveloperException() :  base() 	{	}
		public PluginDeveloperException(string message) :  base(message)	{	}
		/// <summary>
		/// The deserialization constructor. Without it a serialized instance of this [Serializable]
		/// exception cannot be rebuilt.
		/// </summary>
		protected PluginDeveloperException( SerializationInfo info, StreamingContext context ) : base(info, context)	{	}
	}

	/// <summary>
	///     Exception type used when an application cannot be started for any reason.
	/// </summary>
	[Serializable]
	public class AppStartException : Exception
	{
		private string appName;

		/// <summary>
		/// The app name is kept beside the message, not inside it.
		/// </summary>
		public AppStartException(string appName, string message)
				: base(message)
		{
			this.appName = appName;
		}

		public AppStartException(string appName, string message, Exception innerException)
				: base(message, innerException)
		{
			this.appName = appName;
		}

		public string AppName
		{
			get { return appName; }
			set { this.appName = value; }
		}
	}

	/// <summary>
	///     Exception type used when an application is not available.
	/// </summary>
	[Serializable]
	public class AppNotAvailableException : Exception
	{
		/// <summary>
		/// Constructs a new AppNotAvailableException.
		/// </summary>
		public AppNotAvailableException(string appName)
				: base(appName)
		{
		}

		/// <summary>
		/// Constructs a new AppNotAvailableException.
		/// </summary>
		public AppNotAvailableException(string name, Exception innerException)
				: base(name, innerException)
		{
		}

		/// <summary>
		/// The name passed to the constructor becomes the exception Message, so AppName returns
		/// exactly that text.
		/// </summary>
		public string AppName
		{
			get { return Message; }
		}
	}
	/// <summary>
	///     Exception type used when a plugin is registered a second time.
	/// </summary>
	[Serializable]
	public class PluginAlreadyRegisteredException : Exception
	{
		public PluginAlreadyRegisteredException(string message) : base(message) { }
		protected PluginAlreadyRegisteredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	///     Exception type used when a plugin is asked for that is not loaded.
	/// </summary>
	[Serializable]
	public class PluginNotAvailableException : Exception
	{
		public PluginNotAvailableException(string message) : base(message) { }
		protected PluginNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
