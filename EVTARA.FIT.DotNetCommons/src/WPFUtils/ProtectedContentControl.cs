namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Media;

    /// <summary>Combines a ContentControl and FrameworkElement</summary>
    /// <remarks>One of the biggest reasons that someone would want to use a ContentPresenter to begin with is to have access to the measure/arrange pass.</remarks>
    public abstract class ProtectedContentControl : FrameworkElement
    {
        /// <summary>Backing store for child content.</summary>
        private UIElement _child = null;

        /// <summary>Initializes a new instance of the <see cref="ProtectedContentControl"/> class.</summary>
        public ProtectedContentControl()
        {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this_DataContextChanged);
        }

        /// <summary>Handle when the Data Context changes on the element</summary>
        /// <param name="sender">The ProtectedContentControl</param>
        /// <param name="e">DataContext change event args</param>
        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement child = this.ProtectedChild as FrameworkElement;
            if ((child != null))
            {
                // The DataContext is copied onto the child whenever it changes on this element.
                child.DataContext = this.DataContext;
            }
        }

        /// <summary>ArrangeOverride method of the FrameworkElement</summary>
        /// <param name="arrangeSize">Size value returned from the layout system.</param>
        /// <returns>Desired size of the UIElement.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = this.ProtectedChild;
            if ((child != null))
            {
                // The child always gets the full arranged size, and that same size is reported
                // back as the final size.
                child.Arrange(new Rect(arrangeSize));
            }

            return arrangeSize;
        }

        /// <summary>MeasureOverride method of the FrameworkElement</summary>
        /// <param name="constraint">Size value returned from the layout system.</param>
        /// <returns>The desired size given the available space.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = this.ProtectedChild;
            if ((child != null))
            {
                child.Measure(constraint);
                return child.DesiredSize;
            }

            return new Size();
        }

        /// <summary>
        /// Returns a visual child element at the specified index from a
        /// collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>
        /// The requested child element. This should not return null; if the provided
        /// index is out of range, an exception is thrown.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            // only one child
            if (index != 0 || this._child == null)
            {
                // Only index 0 is valid, and only while a child exists. This matches
                // VisualChildrenCount returning 0 or 1.
                throw new ArgumentOutOfRangeException("Visual_ArgumentOutOfRange");
            }

            return this._child;
        }

        /// <summary>Gets the child</summary>
        [DefaultValue(null)]
        protected virtual UIElement ProtectedChild
        {
            get
            {
                return this._child;
            }

            set
            {
                // Setting the same child again does nothing. Otherwise the old child is detached
                // from both trees before the new one is attached, so an element never has two
                // parents.
                if (this._child != value)
                {
                    // remove old visual and logical child
                    this.RemoveVisualChild(this._child);
                    RemoveLogicalChild(this._child);

                    // set member
                    this._child = value;

                    // add visual and logical child
                    AddLogicalChild(value);
                    this.AddVisualChild(value);

                    // trigger re-layout
                    this.InvalidateMeasure();
                }
            }
        }

        /// <summary>Gets the number of visual child elements within this element.</summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if (this._child != null)
                {
                    return 1;
                }

                return 0;
            }
        }
    }
}
