using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Popup control that follows its placement target when the parent window moves.
	/// </summary>
	public class StickyPopup : Popup
	{
		/// <summary>
		/// Only one window's LocationChanged is subscribed at a time. AttachWindowEvent ignores new
		/// windows until this field is cleared.
		/// </summary>
		private Window _window;

		#region ShouldBeOpen Property

		/// <summary>
		/// Identifies the ShouldBeOpen dependency property.
		/// </summary>
		public static readonly DependencyProperty ShouldBeOpenProperty = DependencyProperty.Register(
			"ShouldBeOpen",
			typeof(bool),
			typeof(StickyPopup),
			new FrameworkPropertyMetadata(false, OnShouldBeOpenChanged));

		/// <summary>
		/// Gets or sets if Popup should be open or not.
		/// </summary>
		public bool ShouldBeOpen
		{
			get { return (bool)GetValue(ShouldBeOpenProperty); }
			set { SetValue(ShouldBeOpenProperty, value); }
		}

		private static void OnShouldBeOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((StickyPopup)d).OnShouldBeOpenChanged(e);
		}

		/// <summary>
		/// Called when ShouldBeOpen has changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnShouldBeOpenChanged(DependencyPropertyChangedEventArgs e)
		{
			// Visibility is driven only through ShouldBeOpen, so binding it keeps IsOpen in step
			// in both directions of change.
			IsOpen = ShouldBeOpen;
		}

		#endregion ShouldBeOpen Property

		/// <summary>
		/// Initializes a new instance of the <see cref="StickyPopup" /> class.
		/// </summary>
		public StickyPopup()
		{
			Loaded += new System.Windows.RoutedEventHandler(this_Loaded);
		}

		/// <summary>
		/// Handles the Loaded event of the this control. 
		/// </summary>
		/// <remarks>
		/// Forces the is open state to respect the ShouldBeOpen property.
		/// </remarks>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			// A popup opened before its target is loaded may not position correctly, so the open
			// state is reapplied once loaded.
			if (ShouldBeOpen)
			{
				IsOpen = true;
			}
		}

		/// <summary>
		/// Handles when the window is moved.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnLocationChanged(object sender, EventArgs e)
		{
			// Nudging HorizontalOffset by a tenth of a pixel and back forces the popup to
			// recompute its screen position. Setting the same value would not register as a
			// change, so the popup would stay where it was.
			double offset = HorizontalOffset;
			HorizontalOffset = offset + .1;
			HorizontalOffset = offset;
		}

		/// <summary>
		/// Called when a dependency property of this popup has changed.
		/// </summary>
		/// <param name="e">Details about the property that changed.</param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == PlacementTargetProperty)
			{
				// Handlers are detached from the old target before attaching the new one, so an
				// old target cannot keep moving this popup.
				DetatchTarget(e.OldValue as UIElement);
				AttachTarget(e.NewValue as UIElement);
			}
		}

		private void AttachTarget(UIElement target)
		{
			if (target != null)
			{
				FrameworkElement feTarget = target as FrameworkElement;
				if (feTarget != null)
				{
					feTarget.Loaded += new System.Windows.RoutedEventHandler(target_Loaded);
					feTarget.Unloaded += new System.Windows.RoutedEventHandler(target_Unloaded);
				}
				// The target may not yet be in a visual tree here, in which case no window is
				// found. target_Loaded tries again later.
				AttachWindowEvent(GetWindow(target));
				// LayoutUpdated also covers moves of the target inside a window that itself has
				// not moved.
				target.LayoutUpdated += new EventHandler(OnLocationChanged);
			}
		}

		private void DetatchTarget(UIElement target)
		{
			if (target != null)
			{
				FrameworkElement feTarget = target as FrameworkElement;
				if (feTarget != null)
				{
					feTarget.Loaded -= new System.Windows.RoutedEventHandler(target_Loaded);
					feTarget.Unloaded -= new System.Windows.RoutedEventHandler(target_Unloaded);
				}

				DetatchWindowEvent();
				target.LayoutUpdated -= new EventHandler(OnLocationChanged);
			}
		}

		private void target_Loaded(object sender, EventArgs e)
		{
			AttachWindowEvent(GetWindow(sender));
		}

		private void target_Unloaded(object sender, EventArgs e)
		{
			DetatchWindowEvent();
		}

		private static Window GetWindow(object element)
		{
			DependencyObject depObj = element as DependencyObject;
			if (depObj != null)
			{
				// The nearest Window ancestor is used. A target hosted outside a Window yields
				// null, and only layout changes then reposition the popup.
				return depObj.VisualAncestors().OfType<Window>().FirstOrDefault();
			}
			return null;
		}

		private void AttachWindowEvent(Window window)
		{
			// An already tracked window is kept. Unloading or retargeting clears it first.
			if (_window == null && window != null)
			{
				_window = window;
				window.LocationChanged += new EventHandler(OnLocationChanged);
			}
		}

		private void DetatchWindowEvent()
		{
			if (_window != null)
			{
				_window.LocationChanged -= new EventHandler(OnLocationChanged);
				_window = null;
			}
		}
	}
}
