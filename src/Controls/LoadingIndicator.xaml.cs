/*
 * Both change callbacks funnel into UpdateAnimation. It rebuilds the animation on
 * rotateTransform's angle whenever either value changes, or removes it once IsActive is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LorneTro.Controls
{
	/// <summary>
	/// A ring that spins while IsActive is true; SpeedRatio scales the speed of one turn per second.
	/// </summary>
	public partial class LoadingIndicator : UserControl
	{
		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.Register("IsActive", typeof(bool), typeof(LoadingIndicator),
			new FrameworkPropertyMetadata(false, OnIsActiveChanged));

		/// <summary>
		/// 1.0 gives one turn per second and 2.0 gives one turn per half second. WPF timelines
		/// reject a zero or negative SpeedRatio, so keep it positive while active.
		/// </summary>
		public static readonly DependencyProperty SpeedRatioProperty =
			DependencyProperty.Register("SpeedRatio", typeof(double), typeof(LoadingIndicator),
			new FrameworkPropertyMetadata(1.0, OnSpeedRatioChanged));

		public LoadingIndicator()
		{
			InitializeComponent();
		}

		public virtual bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		public virtual double SpeedRatio
		{
			get { return (double)GetValue(SpeedRatioProperty); }
			set { SetValue(SpeedRatioProperty, value); }
		}

		static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((LoadingIndicator)d).UpdateAnimation();
		}

		static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((LoadingIndicator)d).UpdateAnimation();
		}

		/// <summary>
		/// Restarts the turn with the current speed while active; stops it otherwise.
		/// </summary>
		void UpdateAnimation()
		{
			if (IsActive)
			{
				// From is fixed at 0, so each rebuild, such as a speed change, restarts the turn
				// at 0 degrees.
				var animation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
				animation.RepeatBehavior = RepeatBehavior.Forever;
				animation.SpeedRatio = SpeedRatio;
				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
			}
			else
			{
				// A null animation clears the angle's animation and returns it to its base value.
				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
			}
		}
	}
}
