/*
 * Scrolls a single child vertically inside a clipping border by animating the top margin of the
 * ContentPresenter that holds it, so the scroll position is the negated margin. Start, MoveUp and
 * MoveDown move to the UI thread and hand off to startScrollAnimation, which turns a speed and
 * direction into a margin animation. Start and MoveUp/MoveDown stop any running animation first,
 * except when Start is asked to scroll toward an end already reached. Dragging with the mouse sets
 * the margin directly, then launches a short eased animation from the last step's movement.
 * CurrentDirection reflects the running animation and goes back to None when it stops or
 * completes, and CanScrollUp and CanScrollDown are announced again after each change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// A very simple control that scrolls the provided content up or down depending on the value of the 
    /// <see cref="ScrollDirection" /> property. <br />
    /// Additionally this control provides the ability to _programmaticly_ control the speed of the scroll effect,
    /// however this control does _not_ provide the ability to respond to the mouse scroll wheel.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Child")]
    public class VerticalMarqueeScroller : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region fire property changes

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void firePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        #endregion


        #region dependency property

        /// <summary>
        /// The default is Up. The change callback raises PropertyChanged for IsScrolling and
        /// ScrollDirectionText, which are computed from this value and have no change notice of
        /// their own.
        /// </summary>
        public static readonly DependencyProperty CurrentDirectionProperty =
            DependencyProperty.Register("CurrentDirection", typeof(ScrollDirection), typeof(VerticalMarqueeScroller),
                new PropertyMetadata(ScrollDirection.Up, handleCurrentDirectionChanged));

        #endregion


        #region handle dependency property changes

        private static void handleCurrentDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VerticalMarqueeScroller scroller = (VerticalMarqueeScroller)d;

            scroller.firePropertyChanged("IsScrolling");
            scroller.firePropertyChanged("ScrollDirectionText");
        }

        #endregion


        #region observable properties

        // this returns the current scroll direction to a string
        public string ScrollDirectionText
        {
            get { return CurrentDirection.ToString(); }
        }

        // indicates whether the control is currently scrolling or not
        public bool IsScrolling
        {
            get { return CurrentDirection != ScrollDirection.None; }
        }

        // holds the current scroll direction (enum)
        public ScrollDirection CurrentDirection
        {
            get { return (ScrollDirection)GetValue(CurrentDirectionProperty); }
            set { SetValue(CurrentDirectionProperty, value); }
        }

        public enum ScrollDirection
        {
            Up,
            Down,
            None
        }

        #endregion


        private bool _supportsDragScrolling = true;


        public VerticalMarqueeScroller()
        {
            // create a border with clip to bounds enabled to cut extra content off
            var border = new Border();

            border.VerticalAlignment = VerticalAlignment.Stretch;
            border.HorizontalAlignment = HorizontalAlignment.Stretch;

            // create a content presenter for the child content
            contentPresenter = new ContentPresenter();
            contentPresenter.Content = Content;

            // set the content presenters child
            border.Child = contentPresenter;
            border.ClipToBounds = true;

            // Turning off hit testing on the presenter sends mouse input to this control and its
            // drag handlers rather than to the child.
            contentPresenter.IsHitTestVisible = false;

            // replace the user controls content
            Content = border;

            // A transparent brush, unlike no background, makes empty areas of the control
            // hit-testable, so drags can start there.
            Background = new SolidColorBrush(Colors.Transparent);

            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(OnMouseDown);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(OnMouseMove);
            this.MouseUp += new System.Windows.Input.MouseButtonEventHandler(OnMouseUp);
        }

        private Point _mouseDownLocation;
        private bool _dragging = false;
        private double _momentum = 0.0;

        /// <summary>
        /// Captures the mouse so that move and up events still arrive when the pointer leaves the
        /// control. Momentum is cleared so a press without movement ends with no glide.
        /// </summary>
        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_supportsDragScrolling) return;

            _mouseDownLocation = e.GetPosition(this);
            _momentum = 0.0;
            _dragging = true;
            this.CaptureMouse();
        }
        /// <summary>
        /// Each step moves the content by the pointer's vertical movement since the last event. The
        /// running animation is stopped first because an active margin animation would override the
        /// local value set here. Example: dragging down 10 px lowers VerticalOffset by 10, stopping
        /// at 0.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_dragging)
            {
                Vector delta = e.GetPosition(this) - _mouseDownLocation;
                _momentum = delta.Y;
                _mouseDownLocation = e.GetPosition(this);
                stopCurrentAnimation(false);
                this.VerticalOffset = Math.Max(0.0, this.VerticalOffset - delta.Y);
            }
        }
        /// <summary>
        /// Turns the last step's movement into a glide, with a speed of -8 times that step, lasting
        /// at most 1 s, with ease-out. A last step of -5 px (dragging up) gives 40 px/s down, so
        /// the content moves at most 40 px further. A step of +5 px gives -40, and that negative
        /// speed in the Down branch moves the glide toward the top. A last step of 0 starts
        /// nothing.
        /// </summary>
        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;
                this.ReleaseMouseCapture();

                startScrollAnimation(ScrollDirection.Down, -_momentum * 8, TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(1.0), new CubicEase() { EasingMode = EasingMode.EaseOut });
            }
        }

        /// <summary>
        /// Gets or sets the scrolled content.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public virtual FrameworkElement Child
        {
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline this type of method across NGen image boundaries")]
            get { return child; }
            // Setting Child swaps the presenter's content. Because of the ContentProperty
            // attribute, XAML content lands here instead of replacing the clipping border.
            set
            {
                this.child = value;
                contentPresenter.Content = value;
            }
        }

        /// <summary>
        /// Resets the scroller position to the start of the content.
        /// </summary>
        public void Reset()
        {
            reset();
        }

        #region private methods

        /// <summary>
        /// Stopping first matters, because a running margin animation would override the zero
        /// offset set next.
        /// </summary>
        private void reset()
        {
            stopCurrentAnimation(false);
            VerticalOffset = 0.0;
        }

        #endregion

        /// <summary>
        /// Positive speeds scroll down and negative ones up, in pixels per second. The scroll
        /// continues to the end because the duration limit is TimeSpan.MaxValue, and the delay
        /// becomes the animation's begin time. Called off the UI thread, the request is queued with
        /// BeginInvoke and the call returns before it runs. A speed of zero only stops any running
        /// animation, while a request toward an end already reached leaves the current animation
        /// running.
        /// </summary>
        public void Start(double startAfterNSeconds, double pixelPerSecond)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => Start(startAfterNSeconds, pixelPerSecond)));
                return;
            }

            if (pixelPerSecond < 0 && !CanScrollUp) return;
            if (pixelPerSecond > 0 && !CanScrollDown) return;

            stopCurrentAnimation(false);
            if (pixelPerSecond > 0)
            {
                startScrollAnimation(ScrollDirection.Down, pixelPerSecond, TimeSpan.FromSeconds(startAfterNSeconds),
                                     TimeSpan.MaxValue,null);
            }
            else if (pixelPerSecond < 0)
            {
                startScrollAnimation(ScrollDirection.Up, -pixelPerSecond, TimeSpan.FromSeconds(startAfterNSeconds),
                                     TimeSpan.MaxValue,null);
            }
        }

        private bool isSlidingNeeded()
        {
            return (VerticalOffset < MaximumVerticalOffset);
        }

        #region doubl triple boogie

        public void MoveUp(double pixel)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<double>(MoveUp), pixel);
                return;
            }

            stopCurrentAnimation(false);
            // Scrolls up at pixel px/s for at most 1 s, so by at most pixel px.
            startScrollAnimation(ScrollDirection.Up, pixel, TimeSpan.Zero, TimeSpan.FromSeconds(1), null);
        }
        /// <summary>
        /// Like MoveUp, this scrolls by at most pixel px over 1 s. There is no CanScrollDown check
        /// here; startScrollAnimation caps the target at MaximumVerticalOffset.
        /// </summary>
        public void MoveDown(double pixel)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<double>(MoveDown), pixel);
                return;
            }

            stopCurrentAnimation(false);
            startScrollAnimation(ScrollDirection.Down, pixel, TimeSpan.Zero, TimeSpan.FromSeconds(1), null);
        }

        #region private methods

        /// <summary>
        /// Duration is the remaining distance in the chosen direction divided by the speed, cut to
        /// maxScrollDuration. The target margin is the current one moved by speed times that
        /// duration. Example: 500 px of content in a 200 px control gives a maximum offset of 300.
        /// At offset 100, Down at 50 px/s takes 4 s and animates the margin from -100 to -300, or
        /// only to -150 if capped at 1 s, while Up at 50 px/s takes 2 s to reach 0. Returns false
        /// only for zero speed or None, and true otherwise, even when nothing moved.
        /// </summary>
        private bool startScrollAnimation(ScrollDirection scrollDirection, double pixelsPerSecond,
                                          TimeSpan startDelay, TimeSpan maxScrollDuration, IEasingFunction easingFunction)
        {
            if (pixelsPerSecond == 0.0) return false;
            TimeSpan duration = TimeSpan.Zero;

            double currentOffset = -VerticalOffset;   // invert the vertical offset as it's our margin we need to work with
            double newOffset = -VerticalOffset;

            // scroll up
            switch (scrollDirection)
            {
                case ScrollDirection.Up:
                    duration = TimeSpan.FromSeconds(Math.Abs(VerticalOffset / pixelsPerSecond));
                    if (duration > maxScrollDuration)
                    {
                        duration = maxScrollDuration;
                    }

                    newOffset = currentOffset + pixelsPerSecond * duration.TotalSeconds;
                    break;

                // scroll down
                case ScrollDirection.Down:
                    duration
                      = TimeSpan.FromSeconds(Math.Abs(Math.Max(0.0, (MaximumVerticalOffset - VerticalOffset)) / pixelsPerSecond));
                    if (duration > maxScrollDuration)
                    {
                        duration = maxScrollDuration;
                    }

                    newOffset = currentOffset - pixelsPerSecond * duration.TotalSeconds;
                    break;

                case ScrollDirection.None:
                    stopCurrentAnimation(false);
                    return false;

                default:
                    throw new ArgumentOutOfRangeException("scrollDirection");
            }

            // Keeps the target margin between -MaximumVerticalOffset and 0, which a negative speed
            // could otherwise overshoot.
            if (newOffset < -MaximumVerticalOffset) newOffset = -MaximumVerticalOffset;
            if (newOffset > 0.0) newOffset = 0.0;

            // Equal offsets mean there is nothing to animate, so the direction is reported as
            // None.
            if (newOffset != currentOffset)
            {
                marginAnimation = new ThicknessAnimation(
                    new Thickness(0, currentOffset, 0, 0),
                    new Thickness(0, newOffset, 0, 0),
                    new Duration(duration));
                Storyboard.SetTargetName(marginAnimation, contentPresenter.Name);
                Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(MarginProperty));
                marginAnimation.BeginTime = startDelay;
                marginAnimation.Completed += handleScrollCompleted;
                // HoldEnd keeps the final margin after completion until stopCurrentAnimation
                // writes it as a local value.
                marginAnimation.FillBehavior = FillBehavior.HoldEnd;
                marginAnimation.EasingFunction = easingFunction;

                contentPresenter.BeginAnimation(MarginProperty, marginAnimation);
                CurrentDirection = scrollDirection;
            }
            else
            {
                stopCurrentAnimation(false);
                CurrentDirection = ScrollDirection.None;
            }

            updateCommandAvailabilityOnNextFrame();

            return true;
        }

        private void updateCommandAvailability()
        {
            firePropertyChanged("CanScrollUp");
            firePropertyChanged("CanScrollDown");
        }

        /// <summary>
        /// Completion means the target was reached, so the animation's end margin is made
        /// permanent.
        /// </summary>
        private void handleScrollCompleted(object sender, EventArgs e)
        {
            stopCurrentAnimation(true);
            // after a scroll event has completed we've scrolled as far as we can, we now need to reset the currentdirection
            CurrentDirection = ScrollDirection.None;
            updateCommandAvailabilityOnNextFrame();
        }

        /// <summary>
        /// Queued on the dispatcher at Render priority rather than raised at once, so listeners
        /// read CanScrollUp and CanScrollDown again in a later dispatcher pass.
        /// </summary>
        private void updateCommandAvailabilityOnNextFrame()
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new Action(updateCommandAvailability));
        }

        // sets and gets the scroll vertical offset.
        public double VerticalOffset
        {
            get { return -contentPresenter.Margin.Top; }
            // Clamps the value to the range from 0 to MaximumVerticalOffset: with a maximum of
            // 300, setting 350 stores 300 and setting -10 stores 0. The value is stored as a
            // negative top margin.
            set
            {
                if (value > MaximumVerticalOffset)
                    value = MaximumVerticalOffset;
                if (value < 0.0)
                    value = 0.0;

                contentPresenter.Margin = new Thickness(0, -value, 0, 0);
            }
        }

        // the maximum offset we can scroll to:
        // content height - visible height
        public double MaximumVerticalOffset
        {
            // Content no taller than the control gives 0, so CanScrollDown is false and Down
            // animations have no distance to cover.
            get
            {
                return Math.Max(0.0, ContentHeight - this.ActualHeight);
            }
        }


        // returns the height of the content
        private double ContentHeight
        {
            // Without a child the height is 0, which makes the maximum offset 0.
            get
            {
                if (child != null)
                    return child.ActualHeight;
                return 0.0;
            }
        }

        #endregion

        #endregion

        #region observable properties - scroll buttons binding
        
        public bool CanScrollUp
        {
            get { return VerticalOffset > 0; }
        }

        public bool CanScrollDown
        {
            get { return VerticalOffset < MaximumVerticalOffset; }
        }
        #endregion

        /// <summary>
        /// When called from another thread, the stop is queued onto the UI thread, as in Start.
        /// </summary>
        public void Stop()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Stop));
                return;
            }

            stopCurrentAnimation(false);
        }

        /// <summary>
        /// Does nothing when no animation is running. The Completed handler is removed first so the
        /// dropped animation cannot later reach handleScrollCompleted. The margin is then fixed as
        /// a local value before BeginAnimation(null) clears the animation: the target on
        /// completion, otherwise the current animated value read back from Margin.
        /// </summary>
        private void stopCurrentAnimation(bool lastScrollFinished)
        {
            if (marginAnimation != null)
            {
                marginAnimation.Completed -= handleScrollCompleted;

                // the problem is that no error occurs if the animation is just stopped
                // while storyboard is still running the offset will jump to the original
                // position for .5 seconds. 
                // To prevent that we read the current animated offset and set it firmly.
                if (lastScrollFinished)
                {
                    contentPresenter.Margin = marginAnimation.To.Value;
                }
                else
                {
                    // Reading Margin yields the animated value, and writing it back stores that as
                    // the base value that remains once the animation is removed.
                    contentPresenter.Margin = contentPresenter.Margin;
                }

                contentPresenter.BeginAnimation(MarginProperty, null);
                marginAnimation = null;

                CurrentDirection = ScrollDirection.None;
                updateCommandAvailabilityOnNextFrame();
            }
        }

        #region private fields

        private FrameworkElement child;
        private ThicknessAnimation marginAnimation;
        private readonly ContentPresenter contentPresenter;

        #endregion

        

        
    }
}
