using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace EVTARA.FIT.DotNetCommons.WPFUtils {
	/// <summary>
	/// A hack to allow a WPF container such as Grid or StackPanel to conservatively determine it's size
	/// when one of its children is conservative in how much space it consumes.  Specifically,
	///  - StackPanel children attempt to take up as much space as they can, while
	///  - Grid children want to the same width or height as the Grid, by default.
	///  
	/// Crude usage: &lt;tools:ConservativeMeasureContainer&gt;&lt;Grid /&gt;&lt;/ tools:ConservativeMeasureContainer&gt;
	/// Better usage: &lt;Window xmlns:tools="clr-namespace:EVTARA.FIT.NeDataEditor.WPFUtils;assembly=NeDataEditor" ...
	/// 				 &lt;tools:ConservativeMeasureContainer&gt;&lt;Grid /&gt;&lt;/ tools:ConservativeMeasureContainer&gt;
	/// 
	/// All you need to do is wrap the target container (which needs to conservatively determine its rederable size)
	/// inside one of these.
	/// </summary>
	public class ConservativeMeasureContainer : Border {
		/// <summary>
		/// Orientation picks the axis on which the child is measured with zero space and then sized
		/// to this container's actual size. The default is Horizontal.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(Direction), typeof(ConservativeMeasureContainer),
				new FrameworkPropertyMetadata(Direction.Horizontal, OnOrientationChanged));
		public Direction Orientation {
			get { return (Direction)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}
		static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((ConservativeMeasureContainer)d).OnOrientationChanged(e);
		}
		/// <summary>
		/// Rebinds the child for the new axis. In the designer with DisableInDesignMode set, the
		/// child stays unbound.
		/// </summary>
		protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e) {
			if (!DisableInDesignMode || !DesignerProperties.GetIsInDesignMode(this))
				SetupBindings();
        }
        
		public static readonly DependencyProperty DisableInDesignModeProperty =
			DependencyProperty.Register("DisableInDesignMode", typeof(bool), typeof(ConservativeMeasureContainer),
				new FrameworkPropertyMetadata(false, OnDisableInDesignModeChanged));
		public bool DisableInDesignMode {
			get { return (bool)GetValue(DisableInDesignModeProperty); }
			set { SetValue(DisableInDesignModeProperty, value); }
		}
		static void OnDisableInDesignModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((ConservativeMeasureContainer)d).OnDisableInDesignModeChanged(e);
		}
		/// <summary>
		/// Only the designer reacts here, because at runtime the design-mode check is false.
		/// Measure is invalidated because MeasureOverride reads the flag.
		/// </summary>
		protected virtual void OnDisableInDesignModeChanged(DependencyPropertyChangedEventArgs e) {
			if (DesignerProperties.GetIsInDesignMode(this)) {
				if ((bool)e.NewValue) {
					ClearBindings();
					InvalidateMeasure();
				}
				else {
					SetupBindings();
					InvalidateMeasure();
				}
			}
        }

		public override UIElement Child {
			get {
				return base.Child;
			}
			set {
				// Bindings on the outgoing child are cleared first, otherwise it would keep
				// tracking this container's size after removal.
				ClearBindings();
				base.Child = value;
				if (!DisableInDesignMode || !DesignerProperties.GetIsInDesignMode(this))
					SetupBindings();
			}
		}
		void ClearBindings() {
			if (Child != null) {
				BindingOperations.ClearBinding(Child, WidthProperty);
				BindingOperations.ClearBinding(Child, HeightProperty);
			}
		}
		/// <summary>
		/// Clearing both axes first means a change from Both to Horizontal leaves no stale Height
		/// binding. A child that is not a FrameworkElement gets no binding.
		/// </summary>
		void SetupBindings() {
			var child = Child as FrameworkElement;
			if (child != null) {
				BindingOperations.ClearBinding(child, WidthProperty);
				BindingOperations.ClearBinding(child, HeightProperty);
				switch (Orientation) {
                    case Direction.Horizontal :
						child.SetupBinding(WidthProperty, this, "ActualWidth", BindingMode.OneWay);
						break;
                    case Direction.Vertical :
						child.SetupBinding(HeightProperty, this, "ActualHeight", BindingMode.OneWay);
						break;
                    case Direction.Both :
						child.SetupBinding(WidthProperty, this, "ActualWidth", BindingMode.OneWay);
						child.SetupBinding(HeightProperty, this, "ActualHeight", BindingMode.OneWay);
						break;
				}
			}
		}

		/// <summary>
		/// Measuring the child with zero space on the chosen axis makes this container request only
		/// its border and padding there, so it takes what the parent arranges. The binding then
		/// sizes the child to that ActualWidth or ActualHeight. Example: Horizontal in a 300-wide
		/// slot gives the child Width 300, whatever its content wants.
		/// </summary>
		protected override Size MeasureOverride(Size constraint) {
			if (!DisableInDesignMode || !DesignerProperties.GetIsInDesignMode(this)) {
				if (Child != null) {
					if (Orientation == Direction.Horizontal) 
						constraint.Width = 0;
					else if (Orientation == Direction.Vertical)
						constraint.Height = 0;
					else if (Orientation == Direction.Both)
						constraint.Width = constraint.Height = 0;
				}
			}
			return base.MeasureOverride(constraint);
		}
	}
}
