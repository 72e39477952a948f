using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Extensions to the Image class.
	/// </summary>
	public class ImageEx : Image
	{
		#region EnableZeroDesiredWidth Property

		/// <summary>
		/// Identifies the EnableZeroDesiredWidth dependency property.
		/// </summary>
		public static readonly DependencyProperty EnableZeroDesiredWidthProperty = DependencyProperty.Register(
			"EnableZeroDesiredWidth",
			typeof(bool),
			typeof(ImageEx),
			new FrameworkPropertyMetadata(false, OnEnableZeroDesiredWidthChanged));

		/// <summary>
		/// Gets or sets if the image width is scaled down if the stretch value is set to fill.
		/// By default this property is disabled which means that the width will not be less than the original image width.
		/// </summary>
		/// This should only be a UI property
		public bool EnableZeroDesiredWidth
		{
			get { return (bool)GetValue(EnableZeroDesiredWidthProperty); }
			set { SetValue(EnableZeroDesiredWidthProperty, value); }
		}

		private static void OnEnableZeroDesiredWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).OnEnableZeroDesiredWidthChanged(e);
		}

		/// <summary>
		/// Called when EnableZeroDesiredWidth has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnEnableZeroDesiredWidthChanged(DependencyPropertyChangedEventArgs e)
		{
			InvalidateMeasure();
		}

		#endregion EnableZeroDesiredWidth Property

		#region EnableZeroDesiredHeight Property

		/// <summary>
		/// Identifies the EnableZeroDesiredHeight dependency property.
		/// </summary>
		public static readonly DependencyProperty EnableZeroDesiredHeightProperty = DependencyProperty.Register(
			"EnableZeroDesiredHeight",
			typeof(bool),
			typeof(ImageEx),
			new FrameworkPropertyMetadata(false, OnEnableZeroDesiredHeightChanged));

		/// <summary>
		/// Gets or sets if the image height is scaled down if the stretch value is set to fill.
		/// By default this property is disabled which means that the height will not be less than the original image height.
		/// </summary>
		/// This should only be a UI property
		public bool EnableZeroDesiredHeight
		{
			get { return (bool)GetValue(EnableZeroDesiredHeightProperty); }
			set { SetValue(EnableZeroDesiredHeightProperty, value); }
		}

		private static void OnEnableZeroDesiredHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageEx)d).OnEnableZeroDesiredHeightChanged(e);
		}

		/// <summary>
		/// Called when EnableZeroDesiredHeight has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnEnableZeroDesiredHeightChanged(DependencyPropertyChangedEventArgs e)
		{
			InvalidateMeasure();
		}

		#endregion EnableZeroDesiredHeight Property

		/// <summary>
		/// Overrides the measure pass to not allow the bitmap's size to grow beyond its actual pixel size.
		/// </summary>
		/// <param name="constraint">size determined by external arguments.</param>
		/// <returns>Desired width/height for this bitmap.</returns>
		protected override Size MeasureOverride(Size constraint)
		{
			// Without a source the image asks for no space. This also prevents Source.Width from
			// being read on null below.
			if (Source == null)
			{
				return new Size();
			}

			Size result = base.MeasureOverride(constraint);

			// Conform measurements to output:
			if (Stretch == System.Windows.Media.Stretch.Fill)
			{
				if (EnableZeroDesiredWidth)
				{
					// A zero desired width lets the parent shrink the image freely. Arrangement
					// still fills whatever space is given.
					result.Width = 0;
				}
				else
				{
					// The width is capped at the source's own size. For example, a constraint of
					// 500 on a 64-wide source gives 64, so Fill never asks to grow past it.
					result.Width = Math.Min(result.Width, Source.Width);
				}
				if (EnableZeroDesiredHeight)
				{
					result.Height = 0;
				}
				else
				{
					// Source.Height is in device-independent units, so the cap depends on the
					// bitmap's DPI as well as its pixel count.
					result.Height = Math.Min(result.Height, Source.Height);
				}
			}

			return result;
		}
	}
}
