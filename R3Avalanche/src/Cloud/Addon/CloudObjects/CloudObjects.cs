using System;
using R3.Avalanche.Cloud.Services;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud.Addon.CloudObjects
{
	/// <summary>
	/// Provides the source of the WCF object view
	/// </summary>
	[Serializable]
	public enum CloudObjectInfoSource
	{
		CloudService,
		WCFLiveReference
	}

	/// <summary>
	/// The class constraints mean CloudObject and CallbackObject can be null.
	/// </summary>
	public interface ICloudObjectSource<T, TCallback> 
		: ICloudConsumerEngine, IDisposable 
		where T : class 
		where TCallback : class
	{
		/// <summary>
		/// The failure callback gets only a message string.
		/// </summary>
		void RegisterObjectReadyCallback(Action<T> objectReadyCallback, Action<string> objectFailedCallback);

		T CloudObject { get; }
		TCallback CallbackObject { get; }
	}

	/// <summary>
	/// A cloud object source without a callback object.
	/// </summary>
	public interface ICloudObjectSource<T> : ICloudObjectSource<T, object>
		where T : class
	{
	}
}
