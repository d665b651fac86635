/*
 * Names the stages of a cloud service's lifetime as message values numbered from zero.
 */
using System.ServiceModel;

namespace R3.Avalanche.Cloud.CloudComponents
{
	#region Cloud Message Values
	public enum CloudMessageConstants
	{
		RequestServiceCreation = 0,
		AllocatingCloudResource,
		RunningCustomTask,
		StoppingService,
		ServiceDisposed
	}
	#endregion
}
