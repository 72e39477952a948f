namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A grid with column,row weights for expanding space evenly amongst its children. A weighted measure
    /// gets applied based on the existence of weights.
    /// </summary>
    public class WeightedMeasureGrid : Grid
    {
        #region Static Methods

        /// <summary>
        /// Retrieves the grid weight value.
        /// </summary>
        /// <param name="d">Element that holds the dependency property value.</param>
        /// <returns>Weight value.</returns>
        public static double GetGridWeight(DependencyObject d)
        {
            return (double)d.GetValue(GridWeightProperty);
        }

        /// <summary>
        /// Sets the GridWeight property to the specified value.
        /// </summary>
        /// <param name="d">Element to invalidate measure on change.</param>
        /// <param name="value">New value for weight.</param>
        public static void SetGridWeight(DependencyObject d, double value)
        {
            d.SetValue(GridWeightProperty, value);
        }

        /// <summary>
        /// Dependency property callback for the GridWeightProperty.
        /// </summary>
        /// <param name="sender">Element which had the property changed.</param>
        /// <param name="args">Change args for dependency property.</param>
        private static void OnGridWeightChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is FrameworkContentElement)
            {
                // Only FrameworkContentElements, such as row and column definitions, trigger a
                // re-measure of their parent here.
                DependencyObject parent = ((FrameworkContentElement)sender).Parent;
                // be careful if column and grid are in sync; can set column and not measure parent
                if (parent is UIElement)
                {
                    ((UIElement)parent).InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Gets the user specified GridLength for the row or column.
        /// </summary>
        /// <param name="d">Element with the dependency property.</param>
        /// <returns>GridLength for a row or column.</returns>
        private static GridLength GetUserGridLength(DependencyObject d)
        {
            return (GridLength)d.GetValue(UserGridLengthProperty);
        }

        /// <summary>
        /// Sets the user specified GridLength for the row or column.
        /// </summary>
        /// <param name="d">Element with the dependency property.</param>
        /// <param name="value">GridLength value to set the property to.</param>
        private static void SetUserGridLength(DependencyObject d, GridLength value)
        {
            d.SetValue(UserGridLengthProperty, value);
        }
        #endregion

        // The use weights property registration
        /// <summary>
        /// Wrapper for the DependencyProperty UseWeight.
        /// </summary>
        public bool UseWeights
        {
            get
            {
                return (bool)this.GetValue(UseWeightsProperty);
            }

            set
            {
                this.SetValue(UseWeightsProperty, value);
            }
        }

        /// <summary>
        /// Dependency property callback for UseWeightsProperty.
        /// </summary>
        /// <param name="sender">Element whose UseWeights property changed.</param>
        /// <param name="args">Dependency property change args.</param>
        private static void OnUseWeightsChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            WeightedMeasureGrid grid = sender as WeightedMeasureGrid;
            // Turning weights on saves each user length before WeightedMeasure overwrites them.
            // Turning them off restores those saved lengths.
            if (grid.UseWeights)
            {
                // remember the user values
                foreach (ColumnDefinition column in grid.ColumnDefinitions)
                {
                    SetUserGridLength(column, column.Width);
                }

                foreach (RowDefinition row in grid.RowDefinitions)
                {
                    SetUserGridLength(row, row.Height);
                }
            }
            else
            {
                // set the user values back
                foreach (ColumnDefinition column in grid.ColumnDefinitions)
                {
                    // Turning UseWeights off without ever turning it on restores whatever
                    // UserGridLength holds, which defaults to a 1* length.
                    column.Width = GetUserGridLength(column);
                }

                foreach (RowDefinition row in grid.RowDefinitions)
                {
                    row.Height = GetUserGridLength(row);
                }
            }
        }

        /// <summary>Generate the measurements of the children (based on weight) given a constraint size</summary>
        /// <param name="constraint">Constraint that grid wants to fill</param>
        /// <returns>New size to use based on contstraint</returns>
        /// <remarks>This will set all columns to auto sizes, and then recaculate star sizes based on the desired width of all columns with no
        /// constraint.</remarks>
        protected override Size MeasureOverride(Size constraint)
        {
            /*
             * The grid should preform the default measure when
             * (a) The weighted measure is turned off, or
             * (b) The incoming constraint is infinite
             * 
             * The weighted measure method calls the base method anyhow.
             */
            if (this.UseWeights && constraint.Height < double.PositiveInfinity && constraint.Width < double.PositiveInfinity)
            {
                return this.WeightedMeasure(constraint);
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>Determines if two values are close to each other.</summary>
        /// <param name="d1">A floating-point value.</param>
        /// <param name="d2">Another floating_point value.</param>
        /// <returns>True if the difference is less than 0.00001</returns>
        private static bool AreClose(double d1, double d2)
        {
            return Math.Abs(d1 - d2) < 0.00001;
        }

        /// <summary>This method creates a weighted measure of the stacks assuming a weighted measure pass is requested</summary>
        /// <param name="constraint">Constraint of the grid</param>
        /// <returns>Constraint to use for measure</returns>
        private Size WeightedMeasure(Size constraint)
        {
            // Set sizes to be auto for all columns and rows
            foreach (ColumnDefinition column in this.ColumnDefinitions)
            {
                // Shared size groups are cleared because a shared group could override the auto
                // and star sizes set below.
                column.SharedSizeGroup = null;
                column.Width = GridLength.Auto;
            }

            foreach (RowDefinition row in this.RowDefinitions)
            {
                row.SharedSizeGroup = null;
                row.Height = GridLength.Auto;
            }

            // do a measure, then an arrange, so columns will be right size.
            base.MeasureOverride(constraint);
            // An arrange is needed because ActualWidth and ActualHeight are only filled in after
            // one.
            base.ArrangeOverride(constraint);

            double totalWidths = 0;
            double totalHeights = 0;
            foreach (ColumnDefinition column in this.ColumnDefinitions)
            {
                totalWidths += column.ActualWidth;
            }

            foreach (RowDefinition row in this.RowDefinitions)
            {
                totalHeights += row.ActualHeight;
            }

            double extraWidth = constraint.Width - totalWidths;
            double extraHeight = constraint.Height - totalHeights;

            // if delta is zero we are close enough - we dont want to recalc grid widths is the off chance
            if (extraWidth > 0.00001)
            {
                double totalWeight = 0;
                foreach (ColumnDefinition column in this.ColumnDefinitions)
                {
                    totalWeight += GetGridWeight(column);
                }

                // if there is no weight, make weight 1 for everyone
                if (totalWeight == 0)
                {
                    foreach (ColumnDefinition column in this.ColumnDefinitions)
                    {
                        SetGridWeight(column, 1);
                    }

                    totalWeight = this.ColumnDefinitions.Count;
                }

                foreach (ColumnDefinition column in this.ColumnDefinitions)
                {
                    double weight = GetGridWeight(column) / totalWeight;
                    double desiredWidth = column.ActualWidth + (extraWidth * weight);
                    if (!AreClose(desiredWidth, column.ActualWidth))
                    {
                        // A star value equal to the target pixel width makes stars proportional to
                        // the final widths. For example, 100 and 50 with 60 spare at equal weights
                        // gives 130* and 80*.
                        column.Width = new GridLength(desiredWidth, GridUnitType.Star);
                    }
                }
            }

            if (extraHeight > 0.00001)
            {
                double totalWeight = 0;
                foreach (RowDefinition row in this.RowDefinitions)
                {
                    totalWeight += GetGridWeight(row);
                }

                // if there is no weight, make weight 1 for everyone
                if (totalWeight == 0)
                {
                    foreach (RowDefinition row in this.RowDefinitions)
                    {
                        SetGridWeight(row, 1);
                    }

                    totalWeight = this.RowDefinitions.Count;
                }

                foreach (RowDefinition row in this.RowDefinitions)
                {
                    double weight = GetGridWeight(row) / totalWeight;
                    double desiredHeight = row.ActualHeight + (extraHeight * weight);
                    if (!AreClose(desiredHeight, row.ActualHeight))
                    {
                        row.Height = new GridLength(desiredHeight, GridUnitType.Star);
                    }
                }
            }

            // The final measure runs with the new star lengths. Columns whose target stayed close
            // to their actual width remain Auto.
            return base.MeasureOverride(constraint);
        }
        #region Static Fields

        /// <summary>
        /// Identified the GridWeight dependency property.
        /// </summary>
        public static readonly DependencyProperty GridWeightProperty = DependencyProperty.RegisterAttached(
            "GridWeight",
            typeof(double),
            typeof(WeightedMeasureGrid),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsParentMeasure, new PropertyChangedCallback(OnGridWeightChanged)));

        /// <summary>
        /// Identifies the UserGridLength dependency property.
        /// </summary>
        private static readonly DependencyProperty UserGridLengthProperty = DependencyProperty.RegisterAttached(
            "UserGridLength",
            typeof(GridLength),
            typeof(WeightedMeasureGrid));

        /// <summary>
        /// Identifies the UseWeights dependency property.
        /// </summary>
        public static readonly DependencyProperty UseWeightsProperty = DependencyProperty.Register(
            "UseWeights",
            typeof(bool),
            typeof(WeightedMeasureGrid),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, OnUseWeightsChanged));
        #endregion
    }
}
