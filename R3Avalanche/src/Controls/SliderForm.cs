/*
 * Keeps a borderless form pinned to one edge of a user screen and slides the hosted
 * ISliderFormContent control in and out of view within it. Setting Content places the control at a
 * one-pixel starting strip. Changing CurrentProfile starts a one-shot timer, and each tick moves
 * the control one step toward the bounds for the current profile. Ticks keep re-arming the timer
 * until no movement is left. Layout and timer work is marshalled to Invoker, or to this form when
 * Invoker is null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
	public class SliderForm : Form
	{
		private ISynchronizeInvoke invoker = null;
		private System.Timers.Timer slideTimer = null;
		/// <summary>
		/// Starting keeps the content parked at its one-pixel strip; FullSize and Compact pick
		/// which content size is used.
		/// </summary>
		private SliderProfile currentProfile;
		private ISliderFormContent content = null;
		/// <summary>
		/// Passed to GraphicsUtils.MoveTowardsDesired as the per-tick step.
		/// </summary>
		private Size slideVelocity = new Size(15, 15);

		#region Constructors

		public SliderForm()
		{
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Name = "SliderForm";
			
			// BackColor equals TransparencyKey, so the form's own background is see-through and
			// only the content shows.
			Color transparentColor = Color.FromArgb(0, 1, 0);
			this.BackColor = transparentColor;
			this.TransparencyKey = transparentColor;
			
			// Init the slide timer
			slideTimer = new System.Timers.Timer(30.0);
			// One-shot: updateLocationAndButtonStates restarts it after each step while the
			// content is still moving.
			slideTimer.AutoReset = false;
			// Elapsed is raised on the thread that owns this form, not on a pool thread, so it can
			// touch control bounds.
			slideTimer.SynchronizingObject = this;
			slideTimer.Elapsed += this.handleSlideTimerElapsed;
		}

		protected override void Dispose(bool disposing)
		{
			if (slideTimer != null)
			{
				slideTimer.Stop();
				slideTimer.Enabled = false;
				// The handler is detached and the synchronizing object cleared before disposal, so
				// a pending tick cannot reach a disposed form.
				slideTimer.Elapsed -= this.handleSlideTimerElapsed;
				slideTimer.SynchronizingObject = null;
				slideTimer.Dispose();
				slideTimer = null;
			}

			base.Dispose(disposing);
		}
		
		#endregion

		#region Properties
		
		public ISynchronizeInvoke Invoker
		{
			get { return invoker; }
			set
			{
				invoker = value;
				// Timer ticks are then marshalled to the new invoker, or to this form when it is null.
				slideTimer.SynchronizingObject = value ?? this;
			}
		}
		
		public ISliderFormContent Content
		{
			get { return content; }
			set
			{
				// The old content is removed and unsubscribed before the new one is hooked up, so
				// only one content ever drives this form.
				if (content != null)
				{
					this.Controls.Remove((Control)content);
					content.OnSliderRequirementsChanged -= this.handleContentSliderRequirementsChanged;
					content.OnSliderExpandRequest -= this.handleContentSliderExpandRequest;
					content.OnSliderShrinkRequest -= this.handleContentSliderShrinkRequest;
				}
				content = value;
				if (content != null)
				{
					content.Dock = DockStyle.None;
					content.Parent = this;
					// New content starts as a one-pixel strip at its edge, then the first update
					// pass lays out the form.
					Rectangle bounds = this.calculateStartingBoundsWithinForm();
					content.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
					this.updateLocationAndButtonStates();
					content.OnSliderRequirementsChanged += this.handleContentSliderRequirementsChanged;
					content.OnSliderExpandRequest += this.handleContentSliderExpandRequest;
					content.OnSliderShrinkRequest += this.handleContentSliderShrinkRequest;
				}
			}
		}

		public void MoveImmediatelyToDesiredLocation()
		{
			// Skips the animation: form and content are set straight to their target bounds on the
			// invoker's thread.
			GuiThreadInvoker.Invoke(invoker ?? this, moveImmediatelyToDesiredLocation);
		}
		
		private void moveImmediatelyToDesiredLocation()
		{
			Rectangle desiredFormBounds = this.calculateDesiredFormBounds();
			this.SetBoundsCore(desiredFormBounds.Left, desiredFormBounds.Top, desiredFormBounds.Width, desiredFormBounds.Height,
			                   BoundsSpecified.All);
			Rectangle desiredContentBounds = this.calculateDesiredBoundsWithinForm();
			// Throws NullReferenceException if no content has been set.
			content.SetBounds(desiredContentBounds.X, desiredContentBounds.Y, desiredContentBounds.Width, desiredContentBounds.Height);
		}

		private void handleContentSliderRequirementsChanged(object sender, EventArgs e)
		{
			// Invoking needs a window handle, so change notifications before the handle exists are
			// dropped.
			if (this.IsHandleCreated)
				GuiThreadInvoker.Invoke(invoker ?? this, this.updateLocationAndButtonStates);
		}

		private void handleContentSliderExpandRequest(object sender, EventArgs e)
		{
			if (CurrentProfile == SliderProfile.Compact)
				CurrentProfile = SliderProfile.FullSize;
		}

		private void handleContentSliderShrinkRequest(object sender, EventArgs e)
		{
			// Shrinking only happens from FullSize, and only if the content allows compacting.
			if (CurrentProfile == SliderProfile.FullSize && content.SliderAllowsCompacting)
				CurrentProfile = SliderProfile.Compact;
		}

		public SliderProfile CurrentProfile
		{
			get { return currentProfile; }
			set
			{
				// Assigning the same profile again does not restart the animation.
				if (currentProfile != value)
				{
					currentProfile = value;
					if (content != null)
						content.CurrentSliderProfile = value;
					
					// Animate into whatever the current mode is
					slideTimer.Start();
				}
			}
		}

		#endregion
		
		#region Event Handling
		
		private void handleSlideTimerElapsed(object sender, ElapsedEventArgs e)
		{
			updateLocationAndButtonStates();
		}
		
		#endregion
		
		#region Location Calculation
		
		private void updateLocationAndButtonStates()
		{
			if (content == null)
				return;
			Control contentControl = content as Control;
			if (contentControl == null)
				return;

			// The form is repositioned straight away without animation; only the content inside it
			// slides.
			Rectangle desiredFormBounds = this.calculateDesiredFormBounds();
			if (desiredFormBounds != this.Bounds)
				SetBoundsCore(desiredFormBounds.Left, desiredFormBounds.Top, desiredFormBounds.Width, desiredFormBounds.Height,
				              BoundsSpecified.All);
			
			// One step toward this rectangle runs per tick. For example, a Bottom content 120 high
			// in a 200-high maximum goes from y 199 to y 80.
			Rectangle desiredBoundsWithinForm = (currentProfile == SliderProfile.Starting) ? calculateStartingBoundsWithinForm() : calculateDesiredBoundsWithinForm();
			Rectangle currentControlBounds = contentControl.Bounds;
			if (currentControlBounds != desiredBoundsWithinForm)
			{
				bool wasJustSlightlyOff;
				contentControl.Bounds = GraphicsUtils.MoveTowardsDesired(currentControlBounds, desiredBoundsWithinForm, slideVelocity, out wasJustSlightlyOff);
			}

			// Judged on the bounds from before this tick's move. The form hides once a Starting
			// slide has reached the edge. It shows again once another profile has moved the
			// content away from the edge.
			if (isCloseToEdge(currentControlBounds) && currentProfile == SliderProfile.Starting && this.Visible)
				Hide();
			if (!isCloseToEdge(currentControlBounds) && currentProfile != SliderProfile.Starting && this.Visible == false)
				Show();
			
			// Drive the timer again if we're still slide toward the desired location
			if (currentControlBounds != desiredBoundsWithinForm)
				slideTimer.Start();
		}

		private bool isCloseToEdge(Rectangle bounds)
		{
			if (content == null)
				throw new ArgumentException("No content!!!");
			switch (content.SliderEdge)
			{
				case SliderEdge.Left:
					throw new NotImplementedException("TODO");
				case SliderEdge.Top:
					throw new NotImplementedException("TODO");
				case SliderEdge.Right:
					throw new NotImplementedException("TODO");
				case SliderEdge.Bottom:
					// For a maximum height of 200, the content counts as at the edge once its top
					// is below y 195.
					return (bounds.Y > content.SliderMaximumSize.Height - 5);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Position and size we start at within the form, animating out of view
		/// </summary>
		private Rectangle calculateStartingBoundsWithinForm()
		{
			if (content == null)
				throw new ArgumentException("No content!!!");
			
			SliderEdge edge = content.SliderEdge;
			Size maximumSize = content.SliderMaximumSize;
			// Any profile other than FullSize, Starting included, takes the compact size.
			Size contentSize = (currentProfile == SliderProfile.FullSize) ? content.SliderFullSize : content.SliderCompactSize;

			switch (edge)
			{
				case SliderEdge.Left:
					return new Rectangle(0, 0, 1, contentSize.Height);
				case SliderEdge.Top:
					return new Rectangle(0, 0, contentSize.Width, 1);
				case SliderEdge.Right:
					return new Rectangle(maximumSize.Width - 1, 0, 1, contentSize.Height);
				case SliderEdge.Bottom:
					// Bottom example: with a maximum height of 200, the strip is at y 199, one
					// pixel high and as wide as the content.
					return new Rectangle(0, maximumSize.Height - 1, contentSize.Width, 1);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Desired, non-animated position and size within the form
		/// </summary>
		private Rectangle calculateDesiredBoundsWithinForm()
		{
			if (content == null)
				throw new ArgumentException("No content!!!");
			
			SliderEdge edge = content.SliderEdge;
			Size maximumSize = content.SliderMaximumSize;
			Size contentSize = (currentProfile == SliderProfile.FullSize) ? content.SliderFullSize : content.SliderCompactSize;

			// Starting delegates to the starting strip, so both calculations agree for that
			// profile.
			if (currentProfile == SliderProfile.Starting)
				return this.calculateStartingBoundsWithinForm();
			
			switch (edge)
			{
				case SliderEdge.Left:
					return new Rectangle(0, 0, contentSize.Width, contentSize.Height);
				case SliderEdge.Top:
					return new Rectangle(0, 0, contentSize.Width, contentSize.Height);
				case SliderEdge.Right:
					// Content is right-aligned in the form. For example, a maximum width of 300
					// and content width of 100 give x 200.
					return new Rectangle(maximumSize.Width - contentSize.Width, 0, contentSize.Width, contentSize.Height);
				case SliderEdge.Bottom:
					return new Rectangle(0, maximumSize.Height - contentSize.Height, contentSize.Width, contentSize.Height);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Calculates where and how big the form itself should be on the desktop (as opposed to relative to the
		/// form itself)
		/// </summary>
		private Rectangle calculateDesiredFormBounds()
		{
			if (content == null)
				throw new ArgumentException("No content!!!");
			
			SliderEdge edge = content.SliderEdge;
			// The form always takes the content's maximum size, anchored to the chosen screen's
			// edge and inset by SliderEdgeOffsetPixels.
			Rectangle userScreenBounds = DisplayManager.GetUserScreen(content.SliderScreen).Bounds;
			Size maximumSize = content.SliderMaximumSize;
			
			switch (edge)
			{
				case SliderEdge.Left:
					return new Rectangle(userScreenBounds.Left + content.SliderEdgeOffsetPixels, userScreenBounds.Top, maximumSize.Width, maximumSize.Height);
				case SliderEdge.Top:
					return new Rectangle(userScreenBounds.Left, userScreenBounds.Top + content.SliderEdgeOffsetPixels, maximumSize.Width, maximumSize.Height);
				case SliderEdge.Right:
					return new Rectangle(userScreenBounds.Right - maximumSize.Width - content.SliderEdgeOffsetPixels, userScreenBounds.Top, maximumSize.Width,
					                     maximumSize.Height);
				case SliderEdge.Bottom:
					// Example: a screen bottom of 1080, a maximum height of 200 and an offset of
					// 40 put the form's top at 840.
					return new Rectangle(userScreenBounds.Left, userScreenBounds.Bottom - maximumSize.Height - content.SliderEdgeOffsetPixels, maximumSize.Width,
					                     maximumSize.Height);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		#endregion
		
		#region Click Handling
		
		/// <summary>
		/// Toggles between FullSize and Compact; a click while Starting changes nothing.
		/// </summary>
		private void compactButton_Click(object sender, EventArgs e)
		{
			if (currentProfile == SliderProfile.FullSize)
				CurrentProfile = SliderProfile.Compact;
			else if (currentProfile == SliderProfile.Compact)
				CurrentProfile = SliderProfile.FullSize;
		}

		#endregion
	}
}
