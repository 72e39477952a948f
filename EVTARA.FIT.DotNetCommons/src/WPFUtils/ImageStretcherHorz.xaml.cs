/*
 * Draws one image as three horizontal slices: the left and right strips keep their width while the
 * center strip stretches, and every strip uses the full source height. Left and Right are plain
 * dependency properties that ApplyAllSources reads directly, while SourcePixelSize is cached into
 * integer fields by its change callback. ImageStretcher's attached Params can set all of these. As
 * in the nine-slice version, slices are rebuilt only when Source changes on a loaded control, or
 * at load time when Source is set.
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
	/// <summary>
	///    废弃，用ViewBox代替
	/// </summary>
	public partial class ImageStretcherHorz
	{
		#region 依赖属性

		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof (Uri),
			typeof (ImageStretcherHorz),
			new FrameworkPropertyMetadata(null, OnSourceChanged));


		public static readonly DependencyProperty SourcePixelSizeProperty =
			DependencyProperty.Register("SourcePixelSize", typeof (Size),
				typeof (ImageStretcherHorz), new FrameworkPropertyMetadata(new Size(),
					OnSourcePixelSizeChanged));


		public static readonly DependencyProperty SourceDPIProperty = DependencyProperty.Register("SourceDPI",
			typeof (int), typeof (ImageStretcherHorz), new FrameworkPropertyMetadata(96));

		/// <summary>
		/// Width in source pixels of the fixed left strip. It has no change callback, so a new
		/// value takes effect only on the next ApplyAllSources.
		/// </summary>
		public static readonly DependencyProperty LeftProperty =
			DependencyProperty.Register("Left", typeof (int), typeof (ImageStretcherHorz),
				new FrameworkPropertyMetadata(0));


		public static readonly DependencyProperty RightProperty =
			DependencyProperty.Register("Right", typeof (int), typeof (ImageStretcherHorz),
				new FrameworkPropertyMetadata(0));

		#endregion

		#region 私有变量

		private int sourcePixelWidth;
		private int sourcePixelHeight;

		#endregion

		public ImageStretcherHorz()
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
			((ImageStretcherHorz) d).OnSourceChanged(e);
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
			((ImageStretcherHorz) d).OnSourcePixelSizeChanged(e);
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

		#region Left

		public int Left
		{
			get { return (int) GetValue(LeftProperty); }
			set { SetValue(LeftProperty, value); }
		}

		#endregion

		#region Right

		public int Right
		{
			get { return (int) GetValue(RightProperty); }
			set { SetValue(RightProperty, value); }
		}

		#endregion


		private void ApplyAllSources()
		{
			// Only a horizontal scale is needed, taken from the first window's device transform
			// and left at 1 if that lookup fails. For example, a display with M11 of 1.25 and
			// SourceDPI 96 turns Left 8 into a 10-unit column.
			var Scale = 1d;
			try
			{
				var source = PresentationSource.FromVisual(
					(from o in Application.Current.Windows.OfType<Window>() select o).FirstOrDefault());
				if (source != null && source.CompositionTarget != null)
				{
					var trans = source.CompositionTarget.TransformToDevice;
					Scale = trans.M11 * 96.0 / SourceDPI;
				}
			}
			catch
			{
			}

			Col_Left.Width = new GridLength(Math.Round(Left*Scale));
			Col_Right.Width = new GridLength(Math.Round(Right*Scale));

			// With a 100-pixel-wide source, Left 10 and Right 20, the strips are (0, 0, 10, h) on
			// the left, (80, 0, 20, h) on the right and (10, 0, 70, h) in the center.
			var sourceRect = new Int32Rect(0, 0, Left, sourcePixelHeight);
			ApplySource(Image_Left, sourceRect);

			sourceRect = new Int32Rect(sourcePixelWidth - Right, 0, Right, sourcePixelHeight);
			ApplySource(Image_Right, sourceRect);

			sourceRect = new Int32Rect(Left, 0, sourcePixelWidth - Left - Right, sourcePixelHeight);
			ApplySource(Image_Center, sourceRect);
		}

		/// <summary>
		/// Gives each strip its own cropped BitmapImage of Source, or clears it when Source is
		/// null.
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

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			if (Source != null)
			{
				ApplyAllSources();
			}
		}
	}
}
