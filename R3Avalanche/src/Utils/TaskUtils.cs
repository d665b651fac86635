/*
 * Runs a delegate on a new thread set to single-threaded apartment and returns a Task that
 * completes with its result, or faults with its exception, through a TaskCompletionSource.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace R3.Avalanche.Utils
{
	public class TaskUtils
	{
		public static Task<T> StartSTATask<T>( Func<T> func )
		{
			var tcs = new TaskCompletionSource<T>();
			var thread = new Thread( () =>
				{
					try
					{
						tcs.SetResult( func() );
					}
					catch ( Exception e )
					{
						tcs.SetException( e );
					}
				} );
			// Apartment state has to be set before Start, because a started thread can no longer
			// change it.
			thread.SetApartmentState( ApartmentState.STA );
			thread.Start();
			return tcs.Task;
		}

		public static Task StartSTATask( Action func )
		{
			// The object-typed source is completed with null; callers only see it as a non-generic
			// Task.
			var tcs = new TaskCompletionSource<object>();
			var thread = new Thread( () =>
				{
					try
					{
						func();
						tcs.SetResult( null );
					}
					catch ( Exception e )
					{
						tcs.SetException( e );
					}
				} );
			thread.SetApartmentState( ApartmentState.STA );
			thread.Start();
			return tcs.Task;
		}


	}


}
