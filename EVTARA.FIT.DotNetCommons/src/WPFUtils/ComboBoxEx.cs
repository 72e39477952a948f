using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// useful input control that combines a combo box, a text box and a button this allows the user to type either a defined value or
    /// enter a user defined selection this features is very useful for combobox lists that may be empty
    /// Derived classes may define an auxillary control that will be displayed along the bottom of the list.
    /// Typically this is used to support a special button to allow the user to make a selection not in the list.
    /// </summary>
    public class ComboBoxEx : System.Windows.Controls.ComboBox
    {
        // Using a DependencyProperty as the backing store for AuxillaryElement. This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty AuxiliaryElementProperty =
            System.Windows.DependencyProperty.Register("AuxiliaryElement", typeof(System.Windows.UIElement), typeof(ComboBoxEx),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAuxiliaryElementChanged)));

        public System.Windows.UIElement AuxiliaryElement
        {
            get
            {
                return (System.Windows.UIElement)GetValue(AuxiliaryElementProperty);
            }
            set
            {
                SetValue(AuxiliaryElementProperty, value);
            }
        }

        private static void OnAuxiliaryElementChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((ComboBoxEx)d).OnAuxiliaryElementChanged(e);
        }

        /// <summary>
        /// Overrides should call base, or the container stops following later changes.
        /// </summary>
        protected virtual void OnAuxiliaryElementChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied the container is null. The value is not lost, because
            // OnApplyTemplate copies AuxiliaryElement in once the part exists.
            if (auxiliaryContainer != null)
            {
                auxiliaryContainer.Child = AuxiliaryElement;
            }
        }

        /// <summary>
        /// Runs once, before the first ComboBoxEx is created. It stores a style under the
        /// ComboBoxEx type key, based on whatever ComboBox style the application resolves at that
        /// moment, so the derived control keeps the application's ComboBox look. If no Application
        /// exists yet, nothing is registered. A ComboBox style added later is not picked up, and
        /// any earlier entry under this key is overwritten.
        /// </summary>
        static ComboBoxEx()
        {
            // WPF's toolkit build-in style for ComboBox doesnt allow for adding additional controls to the drop-down window
            // (although you can add items to the list).
            // Create a derived class from ComboBox so we can specify add drop down items to the window
            // The Auxillary element will be added as the last item in the combobox
            if (Application.Current != null)
            {
                Style toolkitComboBoxStyle = new Style
                {
                    BasedOn = Application.Current.TryFindResource(typeof(ComboBox)) as Style,
                    TargetType = typeof(ComboBoxEx),
                };
                Application.Current.Resources[typeof(ComboBoxEx)] = toolkitComboBoxStyle;
            }
        }

        public ComboBoxEx()
            : base()
        {
        }

        /// <summary>
        /// Internal control that can be used by the retrieve and use the editable text box.
        /// This is useful to simplify styling to override the default control template
        /// </summary>
        public System.Windows.Controls.TextBox EditableTextBox
        {
            get
            {
                // This returns null until the template is applied, or when the template has no
                // part with this name.
                return GetTemplateChild("PART_EditableTextBox") as System.Windows.Controls.TextBox;
            }
        }

        #region SelectionBoxTemplate

        public System.Windows.DataTemplate SelectionBoxTemplate
        {
            get
            {
                return (System.Windows.DataTemplate)GetValue(SelectionBoxTemplateProperty);
            }
            set
            {
                SetValue(SelectionBoxTemplateProperty, value);
            }
        }


        // Using a DependencyProperty as the backing store for SelectionBoxTemplate.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty SelectionBoxTemplateProperty =
            System.Windows.DependencyProperty.Register("SelectionBoxTemplate", typeof(System.Windows.DataTemplate), typeof(ComboBoxEx),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                    new PropertyChangedCallback((s, e) =>
                    {
                        ComboBoxEx cmb = (ComboBoxEx)s;
                        // Before the template is applied there is nothing to update.
                        // OnApplyTemplate assigns the template later.
                        if (cmb.selectionBoxHost == null)
                        {
                            return;
                        }
                        if (e.NewValue != null)
                        {
                            cmb.selectionBoxHost.ContentTemplate = e.NewValue as System.Windows.DataTemplate;
                        }
                        else
                        {
                            // Clearing the template falls back to the item template ComboBox
                            // supplies for the chosen item.
                            cmb.selectionBoxHost.ContentTemplate = cmb.SelectionBoxItemTemplate;
                        }
                    })));


        private System.Windows.Controls.ContentPresenter selectionBoxHost;

        #endregion

        #region AuxiliaryElement

        private System.Windows.Controls.Decorator auxiliaryContainer;

        #endregion


        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must be laid out so that this lookup returns the presenter of the
            // chosen item. Otherwise SelectionBoxTemplate is applied to the wrong element.
            this.selectionBoxHost = ExtensionMethods.FindVisualChild<System.Windows.Controls.ContentPresenter>(this);
            // A null SelectionBoxTemplate leaves the template's own ContentTemplate in place.
            if (this.selectionBoxHost != null && this.SelectionBoxTemplate != null)
            {
                this.selectionBoxHost.ContentTemplate = this.SelectionBoxTemplate;
            }
            // This part is optional. Templates without PART_AuxiliaryContainer simply never show
            // the auxiliary element.
            this.auxiliaryContainer = GetTemplateChild("PART_AuxiliaryContainer") as System.Windows.Controls.Decorator;
            if (this.auxiliaryContainer != null)
            {
                this.auxiliaryContainer.Child = this.AuxiliaryElement;
            }
        }
        #endregion


        #region SelectionBoxItem

        /// <summary>
        /// Registered as attached, so any DependencyObject can hold it through the static
        /// accessors.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectionBoxItemProperty2 =
            System.Windows.DependencyProperty.RegisterAttached("SelectionBoxItem", typeof(object), typeof(ComboBoxEx),
                new FrameworkPropertyMetadata(null));


        public static object GetSelectionBoxItem(DependencyObject d)
        {
            return d.GetValue(SelectionBoxItemProperty2);
        }

        public static void SetSelectionBoxItem(DependencyObject d, object value)
        {
            d.SetValue(SelectionBoxItemProperty2, value);
        }

        #endregion

        #region SelectionBoxItemEx
        /// <summary>
        /// Overrides the default behavior of the SelectionBoxItem
        /// When this item is set, the SelectedItem is also set to the same value
        /// </summary>
        public object SelectionBoxItemEx
        {
            get
            {
                return GetValue(SelectionBoxItemExProperty);
            }
            set
            {
                SetValue(SelectionBoxItemExProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for SelectionBoxItemEx.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty SelectionBoxItemExProperty =
            System.Windows.DependencyProperty.Register("SelectionBoxItemEx", typeof(object), typeof(ComboBoxEx),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectionBoxItemExChanged)));

        #endregion


        #region SelectionBoxItemEx Implementation


        private static void OnSelectionBoxItemExChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComboBoxEx)d).OnSelectionBoxItemExChanged(e);
        }

        protected virtual void OnSelectionBoxItemExChanged(DependencyPropertyChangedEventArgs e)
        {
            // This is one-way. Picking from the list does not update SelectionBoxItemEx, and
            // assigning the value it already holds raises no callback, so that item is not
            // reselected.
            this.SelectedItem = e.NewValue;
        }

        #endregion



    }
}
