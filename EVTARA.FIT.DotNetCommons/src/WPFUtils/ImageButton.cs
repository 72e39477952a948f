/*
 * Extends Button with an image address, an image margin and a highlight flag, all stored as
 * dependency properties so XAML and templates can bind to them. SourceUri, ImageMargin and
 * IsHighlighted are registered as attached properties, so the static Get/Set methods can also set
 * them on any element. Setting SourceUri on an ImageButton copies the new value into ImageUri; on
 * other elements the value is only stored.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public class ImageButton : Button
	{
		public static readonly DependencyProperty ImageUriProperty =
			DependencyProperty.Register("ImageUri", typeof (Uri), typeof (ImageButton), new FrameworkPropertyMetadata(null));

		public Uri ImageUri
		{
			get { return (Uri) GetValue(ImageUriProperty); }
			set { SetValue(ImageUriProperty, value); }
		}

		public static readonly DependencyProperty SourceUriProperty =
			DependencyProperty.RegisterAttached("SourceUri", typeof (Uri), typeof (ImageButton),
				new FrameworkPropertyMetadata(null, OnSourceUriChanged));

		public static Uri GetSourceUri(DependencyObject d)
		{
			return (Uri) d.GetValue(SourceUriProperty);
		}

		public static void SetSourceUri(DependencyObject d, Uri value)
		{
			d.SetValue(SourceUriProperty, value);
		}

		/// <summary>
		/// Runs for every element SourceUri changes on, and the type check limits the copy to
		/// ImageButton. ImageUri therefore follows the latest SourceUri, but a direct ImageUri
		/// assignment is not written back to SourceUri.
		/// </summary>
		private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = d as ImageButton;
			if (button != null)
			{
				button.ImageUri = (Uri) e.NewValue;
			}
		}

		public Uri SourceUri
		{
			get { return (Uri) GetValue(SourceUriProperty); }
			set { SetValue(SourceUriProperty, value); }
		}

		public static readonly DependencyProperty ImageMarginProperty =
			DependencyProperty.RegisterAttached("ImageMargin", typeof (Thickness), typeof (ImageButton),
				new FrameworkPropertyMetadata(new Thickness(0)));

		public static Thickness GetImageMargin(DependencyObject d)
		{
			return (Thickness) d.GetValue(ImageMarginProperty);
		}

		public static void SetImageMargin(DependencyObject d, Thickness value)
		{
			d.SetValue(ImageMarginProperty, value);
		}

		public Thickness ImageMargin
		{
			get { return (Thickness) GetValue(ImageMarginProperty); }
			set { SetValue(ImageMarginProperty, value); }
		}

		/// <summary>
		/// Defaults to false and has no change callback, so nothing in this class reacts when it is
		/// set.
		/// </summary>
		public static readonly DependencyProperty IsHighlightedProperty =
			DependencyProperty.RegisterAttached("IsHighlighted", typeof (bool), typeof (ImageButton),
				new FrameworkPropertyMetadata(false));

		public static bool GetIsHighlighted(DependencyObject d)
		{
			return (bool) d.GetValue(IsHighlightedProperty);
		}

		public static void SetIsHighlighted(DependencyObject d, bool value)
		{
			d.SetValue(IsHighlightedProperty, value);
		}
	}
}
