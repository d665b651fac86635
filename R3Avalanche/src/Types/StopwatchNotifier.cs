#region Using

using System;
using System.Collections.Generic;
using System.Timers;
using R3.Avalanche.Utils;

#endregion

namespace R3.Avalanche.Types
{
	/// <summary>
	///  Provides a stopwatch that notifies subscribers when certain durations occur.
	/// </summary>
	public class StopwatchNotifier
	{
		/// <summary>
		/// A new stopwatch starts stopped at zero. currentStartTimestamp is only read while
		/// running.
		/// </summary>
		public StopwatchNotifier()
		{
			elapsedAccumulate = TimeSpan.Zero;
			currentStartTimestamp = DateTime.UtcNow;
			isStarted = false;
		}

		#region Private Variables
		bool isStarted;
		TimeSpan elapsedAccumulate;

		DateTime currentStartTimestamp;

		Dictionary<TimeSpan, NotificationData> notifications = 
			new Dictionary<TimeSpan, NotificationData>();

		private object syncLock = new object();
		#endregion

		#region Main Methods

		public TimeSpan ElapsedDuration
		{
			get
			{
				// If it ran 3 s, was stopped, and was started again 2 s ago, this returns 5 s.
				return (elapsedAccumulate + elapsedSnapshot);
			}
			set
			{
				// Move the current start time to refresh our elapsed
				elapsedAccumulate = value;
				// The value goes into the accumulator and the running span restarts from now, so a
				// running stopwatch keeps counting on from the value. Timers are then re-armed.
				currentStartTimestamp = DateTime.UtcNow;

				refreshNotificationData();
			}
		}

		/// <summary>
		/// Elapsed duration is the time elapsed while the stopwatch was running
		/// </summary>
		private TimeSpan elapsedSnapshot
		{
			get
			{
				lock (syncLock)
				{
					if (isStarted)
					{
						return (DateTime.UtcNow - currentStartTimestamp);
					}
					else
					{
						// If not started, just return zero
						return TimeSpan.Zero; 
					}
				}
			}
		}

		/// <summary>
		/// Starts or resumes this stopwatch.
		/// </summary>
		public void Start()
		{
			lock (syncLock)
			{
				if (!isStarted)
				{
					// Record the time we are starting, then set the state to running.
					currentStartTimestamp = DateTime.UtcNow;
					isStarted = true;

					refreshNotificationData();
				}
			}
		}

		/// <summary>
		/// Stops or pauses this stopwatch.
		/// </summary>
		public void Stop()
		{
			lock (syncLock)
			{
				if (isStarted)
				{
					// Record the elapsed time, then set the state to stopped.
					elapsedAccumulate += elapsedSnapshot;
					isStarted = false;

					refreshNotificationData();
				}
			}
		}

		/// <summary>
		/// Resets the elapsed duration to zero.
		/// </summary>
		public void Reset()
		{
			lock (syncLock)
			{
				ElapsedDuration = TimeSpan.Zero;
				refreshNotificationData();
			}
		}

		/// <summary>
		/// Releases resources
		/// </summary>
		public void Dispose()
		{
			lock (syncLock)
			{
				Reset();
				ClearAllNotificationSubscriptions();
			}
		}

		#endregion

		#region Subscription Methods
		/// <summary>
		/// Adds a new notification subscriptions after <paramref name="notificationDuration"/> has elapsed
		/// </summary>
		/// <param name="notificationDuration"></param>
		/// <param name="notificationDelegate"></param>
		public void AddNotificationSubscription(TimeSpan notificationDuration, StopwatchNotificationEventHandler notificationDelegate)
		{
			lock (syncLock)
			{
				// Subscriptions for the same duration share one NotificationData and one timer.
				// Adding the same delegate twice makes it run twice.
				if (!notifications.ContainsKey(notificationDuration))
				{
					notifications[notificationDuration] = new NotificationData(this, notificationDuration);
				}

				notifications[notificationDuration].SubscribeNotification(notificationDelegate);
			}
		}

		/// <summary>
		/// Clears all subscribers to the notification duration specified
		/// </summary>
		/// <param name="notificationDuration"></param>
		public void ClearNotificationSubscription(TimeSpan notificationDuration)
		{
			lock (syncLock)
			{
				if (notifications.ContainsKey(notificationDuration))
				{
					notifications[notificationDuration].Dispose();
					notifications.Remove(notificationDuration);
				}
			}
		}

		/// <summary>
		/// Clears all notification subscriptions
		/// </summary>
		public void ClearAllNotificationSubscriptions()
		{
			lock (syncLock)
			{
				// Each timer is stopped and disposed before its entry is dropped.
				notifications.Values.Foreach(notification => notification.Dispose());
				notifications.Clear();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Restarts all notifications to the latest available information.
		/// </summary>
		private void refreshNotificationData()
		{
			// Every state change re-arms each timer from the new elapsed value.
			notifications.Values.Foreach(notification => notification.RefreshStatus());
		}
		#endregion

		#region Helper Class

		/// <summary>
		/// Stores the events when stopwatch gets to a time to notify.  Monitors elapsed time of stopwatch.
		/// </summary>
		private class NotificationData
		{
			private Timer monitorTimer;

			private StopwatchNotifier stopwatch;
			private TimeSpan notifyAtTime;

			/// <summary>
			/// What you should subscribe to when a notification has elapsed
			/// </summary>
			public event StopwatchNotificationEventHandler subscribers;

			public NotificationData(StopwatchNotifier stopwatch, TimeSpan notificationDuration)
			{
				this.stopwatch = stopwatch;
				this.notifyAtTime = notificationDuration;

				monitorTimer = new Timer();
				monitorTimer.Enabled = true;
				// AutoReset false makes the timer fire at most once per arming. Stop then leaves
				// it idle with the handler attached until RefreshStatus arms it.
				monitorTimer.AutoReset = false;
				monitorTimer.Elapsed += monitorTimer_Elapsed;
				monitorTimer.Stop();

				RefreshStatus();
			}

			public void Dispose()
			{
				if (monitorTimer != null)
				{
					monitorTimer.Stop();
					monitorTimer.Elapsed -= monitorTimer_Elapsed;
					monitorTimer.Enabled = false;
					monitorTimer.Dispose();
					monitorTimer = null;
				}
				subscribers = null;
			}

			private void monitorTimer_Elapsed(object sender, ElapsedEventArgs e)
			{
				if (subscribers != null)
				{
					// System.Timers.Timer raises this on a thread-pool thread, outside syncLock.
					// Handlers receive the stopwatch and the duration they subscribed to.
					subscribers(stopwatch, notifyAtTime);
				}
			}

			/// <summary>
			/// Subscribes a new delegate to the notification process.
			/// </summary>
			/// <param name="notificationDelegate"></param>
			public void SubscribeNotification(StopwatchNotificationEventHandler notificationDelegate)
			{
				subscribers += notificationDelegate;
			} 

			/// <summary>
			/// Restart the monitoring system with the updated data.
			/// </summary>
			public void RefreshStatus()
			{
				// Stop any existing monitoring thread
				monitorTimer.Stop();

				// If we're not running, there'll be no need to set up notifications.
				if (!stopwatch.isStarted)
				{
					// A stopped stopwatch leaves the timer off until Start re-arms it.
					return;
				}

				// Compute and initialize the timer to go off when necessary
				TimeSpan elapsedDuration = stopwatch.ElapsedDuration;

				// Notifications are only set up if we've not yet got there.
				if (elapsedDuration < notifyAtTime)
				{
					// With notifyAtTime 10 s and 4 s elapsed, the timer fires in 6000 ms. A
					// duration already reached is not armed again.
					TimeSpan remainingTime = notifyAtTime - elapsedDuration;
					monitorTimer.Interval = remainingTime.TotalMilliseconds;
					monitorTimer.Start();
				}
			}
		}
		#endregion
	}
}
