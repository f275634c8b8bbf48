/*
 * Content control that spins its content around its centre while visible. When it becomes visible,
 * it puts a new rotate transform on the content and starts an endless animation. When it is
 * hidden, it removes that transform. Content that is not a UIElement is left alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelteRo.Metro.Controls
{
	public class SpinningControl : ContentControl {
		static SpinningControl() {
			// Points the default style key at this type, so a theme style for SpinningControl is
			// applied.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinningControl), new FrameworkPropertyMetadata(typeof(SpinningControl)));
		}
        
        public SpinningControl() {
			IsVisibleChanged += OnIsVisibleChanged;
		}

		private DoubleAnimation rotateAnimation;
		public DoubleAnimation RotateAnimation {
			// Created on first use and reused for every later show.
			get { return X.NotNull(ref this.rotateAnimation, CreateRotateAnimation); }
		}

        private DoubleAnimation CreateRotateAnimation()
        {
            // One turn every 1.5 seconds is 240 degrees per second.
            DoubleAnimation result = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.5)));
            result.RepeatBehavior = RepeatBehavior.Forever;
            return result;
        }

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
			var visible = (bool)dependencyPropertyChangedEventArgs.NewValue;
			var element = Content as UIElement;

			if (element == null) return;

			if (visible) {
				var rotateTransform = new RotateTransform();
				element.RenderTransform = rotateTransform;
				// The origin (0.5, 0.5) is relative to the content size, so it turns about its
				// centre.
				element.RenderTransformOrigin = new Point(0.5d, 0.5d);

				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, RotateAnimation);
			} else {
				// Dropping the transform stops the rotation on screen and leaves the content
				// upright.
				element.RenderTransform = null;
			}
		}
	}
}
