/*
 * Wraps a non-repeating System.Timers.Timer and uses Environment.TickCount to track how much of
 * the current period is left. Pause can then stop the inner timer, and Resume restarts it for just
 * the remainder. Each tick handler restores the full interval when auto-reset is on, then raises
 * Elapsed, through the synchronizing object if one is set.
 */
using System;
using System.Timers;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Implements a clone of System.Timers.Timer, but with the ability to Pause/Resume the timer
	/// instead of just Stopping it. It resumes from approximately where it left off, not the full
	/// period + the remaining period.
	/// </summary>
	public class TimerWithPauseCapability
	{
		private int lastResumeTime;
		private double intendedInterval;
		private bool paused;
		private double remainingInterval;
		private bool enabled;

		private System.Timers.Timer actualTimer;

		public TimerWithPauseCapability()
		{
			actualTimer = new System.Timers.Timer();
			// AutoReset starts false here, while a plain System.Timers.Timer defaults to true;
			// intendedInterval copies the inner timer's default interval.
			actualTimer.AutoReset = false;
			actualTimer.Elapsed += handleElapsed;

			intendedInterval = actualTimer.Interval;
		}

		public TimerWithPauseCapability( double interval ) : this()
		{
			actualTimer.Interval = interval;
			intendedInterval = interval;
		}

		public event ElapsedEventHandler Elapsed;

		public bool AutoReset
		{
			get
			{ return actualTimer.AutoReset; }
			set
			{ actualTimer.AutoReset = value; }
		}

		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
		{
			get { return synchronizingObject; }
			set { synchronizingObject = value; }
		}

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if ( value != enabled )
				{
					enabled = value;

					if ( enabled )
					{
						Start();
					}
					else
					{
						Stop();
					}
				}
			}
		}

		public double Interval
		{
			get { return intendedInterval; }
			set
			{
				intendedInterval = value;
				// Only a running timer restarts at once with the full new period; a paused or
				// stopped one keeps the value for the next Start, and Resume from a pause still
				// uses the old remainder.
				if ( actualTimer.Enabled )
				{
					// remaining time is no longer valid after changing intended interval while running
					remainingInterval = 0;
					Stop();
					Start();
				}
			}
		}

		public double RemainingInterval
		{
			get
			{
				if ( paused )
				{
					return remainingInterval;
				}
				// Subtracting int tick counts stays correct across TickCount wrap-around in
				// unchecked arithmetic; the result is floored at 1 ms.
				int elapsedSinceResume = Environment.TickCount - lastResumeTime;
				return Math.Max( 1, remainingInterval - elapsedSinceResume );
			}
		}

		public void Start()
		{
			paused = false;
			enabled = true;
			actualTimer.Interval = intendedInterval;
			lastResumeTime = Environment.TickCount;
			remainingInterval = intendedInterval;
			actualTimer.Start();
		}

		public void Stop()
		{
			paused = false;
			enabled = false;
			remainingInterval = 0;
			actualTimer.Stop();
		}

		public bool IsPaused
		{
			get { return paused; }
		}

		public void Pause()
		{
			// Example: interval 1000, resumed at tick 5000 and paused at 5300 gives a remaining
			// 700, and Resume then runs the inner timer for 700.
			if ( !paused && actualTimer.Enabled )
			{
				// compute duration
				int elapsedSinceResume = Environment.TickCount - lastResumeTime;

				// we can only pause if the timer is enabled
				remainingInterval = Math.Max( 1, remainingInterval - elapsedSinceResume );

				paused = true;
				actualTimer.Stop();
			}

		}

		public void Resume()
		{
			if ( paused )
			{
				lastResumeTime = Environment.TickCount;
				actualTimer.Interval = remainingInterval;
				paused = false;
				actualTimer.Start();
			}

		}

		private System.ComponentModel.ISynchronizeInvoke synchronizingObject;

		private void handleElapsed( object sender, ElapsedEventArgs e )
		{
			// Without AutoReset the single period is over, so the wrapper reports itself disabled.
			if ( !actualTimer.AutoReset )
			{
				enabled = false;
				remainingInterval = 0;
			}
			else
			{
				// After a shortened resumed period, the inner interval is set back to
				// intendedInterval so later periods run the full length.
				lastResumeTime = Environment.TickCount;
				remainingInterval = intendedInterval;
				if ( actualTimer.Interval != intendedInterval )
				{
					actualTimer.Interval = intendedInterval;
				}
			}

			if ( Elapsed != null )
			{
				if ( synchronizingObject != null )
				{
					// Invoke with the delegate and its arguments marshals the call onto that
					// object's thread; without one, Elapsed runs on the inner timer's thread.
					synchronizingObject.Invoke( Elapsed, new object[] { this, e } );
				}
				else
				{
					Elapsed( this, e );
				}
			}
		}

	}

}
