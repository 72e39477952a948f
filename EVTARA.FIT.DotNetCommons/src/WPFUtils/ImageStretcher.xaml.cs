/*
 * Draws one image as a nine-slice grid in which the corners keep their pixel size and the edge and
 * center pieces go into grid cells that stretch. The change callbacks of NonStretchMargin and
 * SourcePixelSize cache their values into integer fields, and the attached Params property sets
 * all three sizing values at once. ApplyAllSources then sizes the outer rows and columns for the
 * display DPI and gives each of the nine Image elements its own cropped BitmapImage of Source. It
 * runs only when Source changes on a loaded control or when the load handler finds Source set. So
 * margin or size changes made after loading are not redrawn until Source changes again.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

#endregion

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public partial class ImageStretcher
	{
		#region 依赖属性

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof (Uri),
			typeof (ImageStretcher),
			new FrameworkPropertyMetadata(null, OnSourceChanged));


		public static readonly DependencyProperty SourcePixelSizeProperty =
			DependencyProperty.Register("SourcePixelSize", typeof (Size),
				typeof (ImageStretcher), new FrameworkPropertyMetadata(new Size(),
					OnSourcePixelSizeChanged));

		public static readonly DependencyProperty SourceDPIProperty = DependencyProperty.Register("SourceDPI",
			typeof (int), typeof (ImageStretcher), new FrameworkPropertyMetadata(96));

		/// <summary>
		/// Attached so it can be set on either stretcher type. Its default instance never triggers
		/// OnParamsChanged, so the defaults it lists are not copied into the individual properties.
		/// </summary>
		public static readonly DependencyProperty ParamsProperty = DependencyProperty.RegisterAttached("Params",
			typeof (ImageStretcherParams), typeof (ImageStretcher),
			new FrameworkPropertyMetadata(new ImageStretcherParams {NonStretchMargin = new Thickness(0), SourcePixelSize = new Size(0, 0), SourceDPI = 96}, OnParamsChanged));

		public static readonly DependencyProperty NonStretchMarginProperty =
			DependencyProperty.Register("NonStretchMargin", typeof (Thickness), typeof (ImageStretcher),
				new FrameworkPropertyMetadata(new Thickness(),
					OnNonStretchMarginChanged));

		#endregion

		#region 私有变量

		/// <summary>
		/// Margin widths in source pixels, truncated from NonStretchMargin, so 10.7 becomes 10.
		/// </summary>
		private int top;
		private int bottom;
		private int left;
		private int right;

		/// <summary>
		/// Source bitmap size in pixels, truncated from SourcePixelSize, and used as the far edge
		/// when cropping the right and bottom slices.
		/// </summary>
		private int sourcePixelWidth;
		private int sourcePixelHeight;

		#endregion

		public ImageStretcher()
		{
			InitializeComponent();
		}

		#region Source

		public Uri Source
		{
			get { return (Uri) GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageStretcher) d).OnSourceChanged(e);
		}

		protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
		{
			if (IsLoaded)
			{
				ApplyAllSources();
			}
		}

		#endregion

		#region SourcePixelSize

		public Size SourcePixelSize
		{
			get { return (Size) GetValue(SourcePixelSizeProperty); }
			set { SetValue(SourcePixelSizeProperty, value); }
		}

		private static void OnSourcePixelSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageStretcher) d).OnSourcePixelSizeChanged(e);
		}

		protected virtual void OnSourcePixelSizeChanged(DependencyPropertyChangedEventArgs e)
		{
			sourcePixelWidth = (int) SourcePixelSize.Width;
			sourcePixelHeight = (int) SourcePixelSize.Height;
		}

		#endregion

		#region SourceDPI

		public int SourceDPI
		{
			get { return (int) GetValue(SourceDPIProperty); }
			set { SetValue(SourceDPIProperty, value); }
		}

		#endregion

		#region Params

		public static ImageStretcherParams GetParams(DependencyObject d)
		{
			return (ImageStretcherParams) d.GetValue(ParamsProperty);
		}

		public static void SetParams(DependencyObject d, ImageStretcherParams value)
		{
			d.SetValue(ParamsProperty, value);
		}

		/// <summary>
		/// Copies the bundle into the target's own properties, whose callbacks then refresh the
		/// cached fields. For an ImageStretcherHorz only the left and right margins are used,
		/// truncated to int, and Top and Bottom are dropped. On any other element, or when the new
		/// value is null, nothing happens.
		/// </summary>
		private static void OnParamsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var stretcher = d as ImageStretcher;
			var isp = e.NewValue as ImageStretcherParams;
			if (stretcher != null && isp != null)
			{
				stretcher.NonStretchMargin = isp.NonStretchMargin;
				stretcher.SourcePixelSize = isp.SourcePixelSize;
				stretcher.SourceDPI = isp.SourceDPI;
				return;
			}
			var horzStretcher = d as ImageStretcherHorz;
			if (horzStretcher != null && isp != null)
			{
				horzStretcher.SourcePixelSize = isp.SourcePixelSize;
				horzStretcher.SourceDPI = isp.SourceDPI;
				horzStretcher.Left = (int) isp.NonStretchMargin.Left;
				horzStretcher.Right = (int) isp.NonStretchMargin.Right;
			}
		}

		#endregion

		#region NonStretchMargin

		public Thickness NonStretchMargin
		{
			get { return (Thickness) GetValue(NonStretchMarginProperty); }
			set { SetValue(NonStretchMarginProperty, value); }
		}

		private static void OnNonStretchMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ImageStretcher) d).OnNonStretchMarginChanged(e);
		}

		protected virtual void OnNonStretchMarginChanged(DependencyPropertyChangedEventArgs e)
		{
			left = (int) NonStretchMargin.Left;
			top = (int) NonStretchMargin.Top;
			right = (int) NonStretchMargin.Right;
			bottom = (int) NonStretchMargin.Bottom;
		}

		#endregion

		private void ApplyAllSources()
		{
			double scaleX = 1;
			double scaleY = 1;
			try
			{
				// Uses the device transform of the first open window. If there is no window, it
				// has no composition target, or the lookup throws, both scales stay 1.
				PresentationSource source = PresentationSource.FromVisual(
					(from o in Application.Current.Windows.OfType<Window>() select o).FirstOrDefault());
				if (source != null && source.CompositionTarget != null)
				{
					var trans = source.CompositionTarget.TransformToDevice;
					// On a 144 DPI display M11 is 1.5, so with SourceDPI 96 scaleX is 1.5 and a
					// 10-pixel left margin gets a 15-unit column. With SourceDPI 144 instead,
					// scaleX is 1 and the column stays 10.
					scaleX = trans.M11 * 96.0 / SourceDPI;
					scaleY = trans.M22 * 96.0 / SourceDPI;
				}
			}
			catch
			{
			}

			Col_Left.Width = new GridLength(Math.Round(left*scaleX));
			Col_Right.Width = new GridLength(Math.Round(right*scaleX));
			Row_Top.Height = new GridLength(Math.Round(top*scaleY));
			Row_Bottom.Height = new GridLength(Math.Round(bottom*scaleY));

			// Crop rectangles are in source pixels. With a 100x40 source and margins of 10 left, 8
			// top, 10 right and 8 bottom, the top-right slice is (90, 0, 10, 8) and the center is
			// (10, 8, 80, 24).
			var sourceRect = new Int32Rect(0, 0, left, top);
			ApplySource(Image_TopLeft, sourceRect);

			sourceRect = new Int32Rect(sourcePixelWidth - right, 0, right, top);
			ApplySource(Image_TopRight, sourceRect);

			sourceRect = new Int32Rect(0, sourcePixelHeight - bottom, left, bottom);
			ApplySource(Image_BottomLeft, sourceRect);

			sourceRect = new Int32Rect(sourcePixelWidth - right, sourcePixelHeight - bottom, right, bottom);
			ApplySource(Image_BottomRight, sourceRect);

			sourceRect = new Int32Rect(left, 0, sourcePixelWidth - left - right, top);
			ApplySource(Image_Top, sourceRect);

			sourceRect = new Int32Rect(left, sourcePixelHeight - bottom, sourcePixelWidth - left - right, bottom);
			ApplySource(Image_Bottom, sourceRect);

			sourceRect = new Int32Rect(0, top, left, sourcePixelHeight - top - bottom);
			ApplySource(Image_Left, sourceRect);

			sourceRect = new Int32Rect(sourcePixelWidth - right, top, right, sourcePixelHeight - top - bottom);
			ApplySource(Image_Right, sourceRect);

			sourceRect = new Int32Rect(left, top, sourcePixelWidth - left - right, sourcePixelHeight - top - bottom);
			ApplySource(Image_Center, sourceRect);
		}

		/// <summary>
		/// Each slice gets its own BitmapImage decoded from Source, with SourceRect as the crop. A
		/// null Source clears the image instead, and a null Image element is skipped.
		/// </summary>
		private void ApplySource(Image image, Int32Rect sourceRect)
		{
			if (image != null)
			{
				BitmapImage bitmap = null;
				if (Source != null)
				{
					bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.UriSource = Source;
					bitmap.SourceRect = sourceRect;
					bitmap.EndInit();
				}
				image.Source = bitmap;
			}
		}

		/// <summary>
		/// Applies a Source that was set while IsLoaded was still false, which OnSourceChanged
		/// skipped. With no Source, nothing is applied here.
		/// </summary>
		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			if (Source != null)
			{
				ApplyAllSources();
			}
		}
	}

	/// <summary>
	/// Holds the three sizing values that the attached Params property hands to a stretcher in one
	/// assignment.
	/// </summary>
	public class ImageStretcherParams
	{
		public Thickness NonStretchMargin { get; set; }
		public Size SourcePixelSize { get; set; }
		public int SourceDPI { get; set; }
	}
}
