/*
 * Draws a child element and, below it, a vertically flipped copy that fades out, as a reflection.
 * Layout sizes and places only the child. OnRender then paints the copy through a VisualBrush that
 * points at the child, under a shared gradient opacity mask and the Reflectivity opacity. Changing
 * Reflectivity invalidates the visual, so the copy is redrawn with the new opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    public class ReflectionControl : Decorator
    {
        private VisualBrush _reflection;
        /// <summary>
        /// Shared by every instance; the first constructor builds and freezes it, and later
        /// instances reuse the same immutable brush.
        /// </summary>
        private static LinearGradientBrush _opacityMask;

        public ReflectionControl()
        {
            this.VerticalAlignment = VerticalAlignment.Center;
            this.HorizontalAlignment = HorizontalAlignment.Center;

            if (_opacityMask == null)
            {
                _opacityMask = new LinearGradientBrush();
                _opacityMask.StartPoint = new Point(0, 0);
                _opacityMask.EndPoint = new Point(0, 1);
                _opacityMask.GradientStops.Add(new GradientStop(Colors.Black, 0.0));
                _opacityMask.GradientStops.Add(new GradientStop(Colors.Black, 0.15));
                // Stops run from the top to the bottom of the brush area: opaque black to 0.15,
                // partly transparent black at 0.4 and 0.7, then transparent from 0.8, so the copy
                // fades away.
                _opacityMask.GradientStops.Add(new GradientStop(Color.FromArgb(0x64, 0x00, 0x00, 0x00), 0.4));
                _opacityMask.GradientStops.Add(new GradientStop(Color.FromArgb(0x0A, 0x00, 0x00, 0x00), 0.7));
                _opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent, 0.8));
                _opacityMask.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
                _opacityMask.Freeze();
            }

            _reflection = new VisualBrush();
            // With Stretch.None the child is drawn at its own size rather than scaled to the
            // rectangle given in OnRender.
            _reflection.Stretch = Stretch.None;
            _reflection.TileMode = TileMode.None;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.Child == null)
                return new Size(0.0, 0.0);

            // The reported size is the child's alone, so the reflection gets no layout space and
            // paints outside the control's bounds.
            Child.Measure(constraint);

            return new Size(this.Child.DesiredSize.Width, this.Child.DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.Child == null)
                return new Size(0.0, 0.0);

            this.Child.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));

            return arrangeBounds;
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            drawingContext.PushOpacityMask(_opacityMask);
            drawingContext.PushOpacity(this.Reflectivity);

            // Assigned on every render so the brush always shows the current Child.
            _reflection.Visual = this.Child;

            drawingContext.PushTransform(new TranslateTransform(0.0, -this.ActualHeight));
            // Drawing passes through the scale first, then the translate. With H as ActualHeight,
            // y becomes 3H−y and then 2H−y. With H = 100, the rectangle's top at y = 2 lands at
            // 198 and its bottom at 102 lands at 98, so the flipped copy sits just below the
            // control.
            drawingContext.PushTransform(new ScaleTransform(1.0, -1.0, 0, ActualHeight * 1.5));

            //Adding this to push the reflection just a little bit lower to match up with the reflection that I have made in PaintShop Pro.

            drawingContext.DrawRectangle(_reflection, null, new Rect(0, 2, this.ActualWidth, this.ActualHeight));
            // These four Pops undo, in reverse order, the scale, translate, opacity and mask
            // pushed above; each Push needs its own Pop.
            drawingContext.Pop();

            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }

        public double Reflectivity
        {
            get { return (double)GetValue(ReflectivityProperty); }
            set { SetValue(ReflectivityProperty, value); }
        }

        public static readonly DependencyProperty ReflectivityProperty = DependencyProperty.Register("Reflectivity", typeof(double), typeof(ReflectionControl), new PropertyMetadata(0.3, handleReflectivityChanged, coerceReflectivity));

        private static void handleReflectivityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ReflectionControl)d).handleReflectivityChanged();
        }

        private void handleReflectivityChanged()
        {
            // Causes OnRender to run again so the reflection uses the new opacity.
            this.InvalidateVisual();
        }

        private static object coerceReflectivity(DependencyObject d, object basevalue)
        {
            if (basevalue is Double)
            {
                return MathUtils.ClipToRange((double)basevalue, 0.0, 1.0);
            }

            return 1;
        }
    }
}
