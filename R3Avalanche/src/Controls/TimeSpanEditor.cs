/*
 * Edits a TimeSpan through five up-down boxes, days to milliseconds, with the last two hidden at
 * start. Setting Duration fills the boxes; editing any box rebuilds Duration from all five, writes
 * it back normalized and raises OnDurationChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    public partial class TimeSpanEditor : UserControl
    {
        public event EventHandler OnDurationChanged;
			
			public TimeSpanEditor()
		    {
		        InitializeComponent();
		        SecondsEditorVisible = false;
		        MilliSecondsEditorVisible = false;
		    }
	        
			private TimeSpan duration;

			[Browsable(true)]
			public bool SecondsEditorVisible 
			{
			    get { return secondsPanel.Visible; }
			    set { secondsPanel.Visible = value; }
			}
			[Browsable(true)]
			public bool MilliSecondsEditorVisible
			{
			    get { return msecsPanel.Visible; }
			    set { msecsPanel.Visible = value; }
			}
			[Browsable(true)]
			public TimeSpan Duration
			{
			    get { return duration; }
			    set
			    {
			        // An unchanged value leaves the boxes alone, and the setter never raises
			        // OnDurationChanged.
			        if (duration != value)
			        {
			            duration = value;
			            copyDurationToEditors();
			        }
			    }
			}


			bool updating;
			void copyDurationToEditors()
			{
			    // Set while writing so that the ValueChanged each box fires is ignored by
			    // anyEditor_ValueChanged.
			    updating = true;
			    //within max range
			    daysEditor.Value = MathUtils.ClipToRange((int) duration.TotalDays, (int) daysEditor.Minimum, (int) daysEditor.Maximum);
			    //within the day: < 24
					hoursEditor.Value = duration.Hours;
			    minsEditor.Value = duration.Minutes;
			    secsEditor.Value = duration.Seconds;
			    msecsEditor.Value = duration.Milliseconds;
			    updating = false;
			}

			private void anyEditor_ValueChanged(object sender, EventArgs e)
			{
			    if (updating) return;
			    // TimeSpan carries overflow upward, so 25 hours becomes 1 day 1 hour, which the
			    // next call shows.
			    duration = new TimeSpan((int) daysEditor.Value, (int) hoursEditor.Value, (int) minsEditor.Value, (int) secsEditor.Value, (int) msecsEditor.Value);
			    copyDurationToEditors(); //update all editors because clipping can occur
			    // Raised only after user edits, with null event args.
			    if (OnDurationChanged != null) OnDurationChanged(this, null);
			}
	  }
}
