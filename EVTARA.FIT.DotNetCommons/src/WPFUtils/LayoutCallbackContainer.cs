/*
 * Decorator whose measure and arrange passes can be taken over by event handlers. Each pass raises
 * its event with args that carry the incoming size and a callback to the Decorator's own layout;
 * if a handler sets Handled, its OutputSize is returned, otherwise the base layout runs as usual.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public class LayoutCallbackContainer : Decorator
	{
		public event EventHandler<LayoutCallbackEventArgs> OnMeasureOverride;
		public event EventHandler<LayoutCallbackEventArgs> OnArrangeOverride;

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			if(OnArrangeOverride != null)
			{
				// OutputSize starts equal to the input, so a handler that only sets Handled
				// returns the unchanged arrange size or constraint.
				LayoutCallbackEventArgs e = new LayoutCallbackEventArgs(arrangeSize, BaseArrangeOverride, this);
				OnArrangeOverride(this, e);

				// If Handled stays false, the base layout runs here even when a handler already
				// called BaseLayoutOverride, so it then runs twice.
				if(e.Handled)
					return e.OutputSize;
			}
				
			return base.ArrangeOverride(arrangeSize);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			if(OnMeasureOverride != null)
			{
				LayoutCallbackEventArgs e = new LayoutCallbackEventArgs(constraint, BaseMeasureOverride, this);
				OnMeasureOverride(this, e);

				if(e.Handled)
					return e.OutputSize;
			}

			return base.MeasureOverride(constraint);
		}

		/// <summary>
		/// The event args cannot reach the protected base methods, so these wrappers are handed to
		/// them as callbacks.
		/// </summary>
		private Size BaseMeasureOverride(Size constraint)
		{
			return base.MeasureOverride(constraint);
		}

		private Size BaseArrangeOverride(Size arrangeSize)
		{
			return base.ArrangeOverride(arrangeSize);
		}

		/// <summary>
		/// Walks up the visual tree past parents that are not FrameworkElements; null if none is
		/// found.
		/// </summary>
		public FrameworkElement FrameworkParent
		{
			get
			{
				DependencyObject visParent = this.VisualParent;
				var fwParent = visParent as FrameworkElement;

				while(fwParent == null && visParent != null)
				{
					visParent = VisualTreeHelper.GetParent(visParent);
					fwParent = visParent as FrameworkElement;
				}

				return fwParent;
			}
		}
	}

	public class LayoutCallbackEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the measure or arrange callback, whichever pass created these args.
		/// </summary>
		Func<Size, Size> _baseLayoutOverride;

		public LayoutCallbackEventArgs(Size inputSize, Func<Size, Size> baseMeasureOverride, LayoutCallbackContainer container)
		{
			_baseLayoutOverride = baseMeasureOverride;
			InputSize = inputSize;
			OutputSize = inputSize;
			Container = container;
		}

		public Size BaseLayoutOverride(Size constraint)
		{
			return _baseLayoutOverride(constraint);
		}

		public Size InputSize { get; private set; }
		public Size OutputSize { get; set; }
		public LayoutCallbackContainer Container { get; private set; }
		/// <summary>
		/// False by default, which lets the container fall back to the base layout.
		/// </summary>
		public bool Handled { get; set; }
	}
}
