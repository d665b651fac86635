using System;
using System.Collections.Generic;
using System.Threading;
using R3.Avalanche.Utils;
using System.Windows.Threading;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A simple non-blocking queue broadcaster.
	/// Continually runs in a back ground thread and aggregates the queue and allows it to be rebroadcasted in mass quantities.
	/// Good for logging, or re-sending GroupEvents
	/// </summary>
	public class QueueBroadcaster<T> : IDisposable
	{
		public delegate void BroadcastRequestEventHandler(Queue<T> broadcastQueue);
		bool isBroadcastThreadRunning;
		Thread broadcastThread;

		BroadcastRequestEventHandler broadcastEventHandler;
		int minimumBroadcastAmount;

		/// <summary>
		/// Creates the broadcaster, the broadcastEventHandler will be called back when the buffer size >= 1
		/// </summary>
		/// <param name="descriptionOfPurpose">A description of the purpose of this queue broadcaster, used as the thread name</param>
		public QueueBroadcaster(BroadcastRequestEventHandler broadcastEventHandler, string descriptionOfPurpose) : this(broadcastEventHandler, 1, descriptionOfPurpose)
		{
			// Nothing else to do
		}

		/// <summary>
		/// The queue is replaced as a whole under broadcastSync. Once handed to the handler, the
		/// old queue belongs to the handler alone.
		/// </summary>
		Queue<T> queue = new Queue<T>();
		object broadcastSync = new object();
		object broadcastLock = new object();

		/// <summary>
		/// Create the broadcaster, the broadcastEventHandler will be called back when the buffer size >= minimumBroadcastAmount
		/// </summary>
		/// <param name="broadcastEventHandler"></param>
		/// <param name="minimumBroadcastAmount">The minimum amount of items in the queue for broadcast - THE MINIMUM IS 1</param>
		public QueueBroadcaster(BroadcastRequestEventHandler broadcastEventHandler, int minimumBroadcastAmount, string descriptionOfPurpose)
		{
			// A minimum of 0 or below is raised to 1.
			this.minimumBroadcastAmount = Math.Max(minimumBroadcastAmount, 1);
			this.broadcastEventHandler = broadcastEventHandler;

			isBroadcastThreadRunning = true;
			broadcastThread = new Thread(mainBroadcastThread);
			broadcastThread.IsBackground = true;
			broadcastThread.Name = "QueueBroadcaster: " + descriptionOfPurpose;
			broadcastThread.Start();
		}

		/// <summary>
		/// Gets whether the queue is currently empty
		/// </summary>
		public bool IsQueueEmpty
		{
			get { lock(broadcastSync) { return queue.Count == 0; } }
		}

		/// <summary>
		/// Adds an object to the broadcast queue
		/// </summary>
		public void Add(T obj)
		{
			lock(broadcastSync)
			{
				queue.Enqueue(obj);
			}
		}

		/// <summary>
		/// Adds a range of objects to the broadcast buffer
		/// </summary>
		public void AddRange(IEnumerable<T> objs)
		{
			lock(broadcastSync)
			{
				objs.Foreach(queue.Enqueue);
			}
		}

		/// <summary>
		/// The main thread for broadcasting
		/// </summary>
		void mainBroadcastThread()
		{

			while(isBroadcastThreadRunning)
			{
				doBroadcast();
			}
		}

		void doBroadcast()
		{
			// Serializes Flush with the background loop, so the handler never runs twice at the
			// same time.
			lock(broadcastLock)
			{
				// catch all the exceptions because we want to keep running no matter what.
				try
				{
					// get the queue and replace it, if there is any thing in the queue
					Queue<T> q = null;

					lock(broadcastSync)
					{
						// The minimum also applies to Flush. With a minimum of 10 and 7 items
						// queued, nothing is sent.
						if(queue.Count >= minimumBroadcastAmount)
						{
							q = queue;
							queue = new Queue<T>();
						}
					}

					// If the queue isn't empty, send it
					if(q != null)
					{
						// The handler runs outside broadcastSync, so Add is never blocked by it.
						// If the handler throws, that batch is logged and lost, and the loop goes
						// on.
						broadcastEventHandler(q);
					}
					else
					{
						// When there is not yet enough to send, the loop polls every 50 ms. A
						// Flush that finds too little also blocks its caller for 50 ms.
						Thread.Sleep(50);
					}

				}
				catch(Exception e)
				{
					Devel.LogError(e, "An error occurred in the queue broadcaster");
				}
			}
		}

		public void Dispose()
		{
			try
			{
				// The loop stops after its current pass. Dispose does not wait for the thread, and
				// items still queued are not sent by the loop.
				isBroadcastThreadRunning = false;

				if(broadcastThread != null)
				{
					broadcastThread = null;
				}
			}
			catch(Exception e)
			{
				Devel.LogWarning(e, "There was an ignorable exception disposing the queue broadcast's thread");
			}
		}

		public void Flush()
		{
			doBroadcast();
		}
	}
}
