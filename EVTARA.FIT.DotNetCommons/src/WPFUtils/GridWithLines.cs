using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Replacement for the normal grid control. Uses Render function in order to display the grid lines
    /// in order to increase the performance.
    /// </summary>
    public class GridWithLines: Grid
    {
        /// <summary>
        /// This is used to render the grid lines into it, because the grid lines need to be rendered ABOVE the backgrounds
        /// of cell 1;1 (left,upper)
        /// </summary>
        protected DrawingVisual myRenderer;

        /// <summary>
        /// Contains all positions of the edges of the columns; so the first edge is column 0 start, the second column 0 end/ column 1 start... 
        /// till last = total width
        /// </summary>
        protected List<double> columnEdgePositions;
        /// <summary>
        /// Contains all positions of the edges of the columns; so the first edge is row 0 start, the second row 0 end/ row 1 start... 
        /// till last = total height
        /// </summary>
        protected List<double> rowEdgePositions;

        /// <summary>
        /// Lines drawn over the cells. Each item's parent is set to this grid whenever the
        /// collection changes, so later property changes on a line trigger a redraw.
        /// </summary>
        protected ObservableCollection<GridLine> gridLines;

        /// <summary>
        /// Per-cell background brushes. Items get their parent set the same way as the grid lines.
        /// </summary>
        protected ObservableCollection<GridCellFill> cellFills;

        public GridWithLines()
            :base()
        {
            // A single DrawingVisual holds every line. It is exposed as the last visual child, so
            // it paints above the cell children and their backgrounds.
            myRenderer = new DrawingVisual();
            AddVisualChild(myRenderer);
            // LayoutUpdated fires after any layout pass anywhere in the tree, not only this
            // grid's. So offsets are re-read and lines redrawn often. Keep the handler cheap.
            LayoutUpdated += new EventHandler(this_LayoutUpdated);

            columnEdgePositions = new List<double>();
            rowEdgePositions = new List<double>();

            gridLines = new ObservableCollection<GridLine>();
            gridLines.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(gridLines_CollectionChanged);

            cellFills = new ObservableCollection<GridCellFill>();
            cellFills.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(cellFills_CollectionChanged);
        }

        /// <summary>
        /// Re-walks the whole collection on every change. Items added later still get their parent.
        /// Removed items keep their old parent reference.
        /// </summary>
        void gridLines_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Setting parent is harmless when repeated, so walking all items is fine.
            foreach (var line in gridLines)
            {
                line.parent = this;
            }
        }

        void cellFills_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var fill in cellFills)
            {
                fill.parent = this;
            }
        }

        /// <summary>
        /// Exposed as a non-generic IList so XAML can add items to it. The collection itself is
        /// never replaced.
        /// </summary>
        public IList GridLines
        {
            get { return gridLines; }
        }

        public IList GridCellFills
        {
            get { return cellFills; }
        }

        /// <summary>
        /// When the layout is changed, i.e. position calculation, e.g. size changed, the rows and the columns need to be rerenderd with the new positions of the rows and columns
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void this_LayoutUpdated(object sender, EventArgs e)
        {
            // Offsets must be refreshed before drawing, because the renderer indexes directly into
            // the edge lists.
            CalculateEdgePositions();
            RenderLinesAndFills();
        }

        /// <summary>
        /// Builds N+1 edges for N definitions. Example: columns of width 50 and 30 give [0, 50,
        /// 80]. With no ColumnDefinitions the list is just [ActualWidth].
        /// </summary>
        private void CalculateEdgePositions()
        {
            columnEdgePositions.Clear();
            for (int i = 0; i < ColumnDefinitions.Count; i++)
            {
                // Offset is only meaningful after WPF has arranged the grid. Before the first
                // arrange every offset is 0.
                columnEdgePositions.Add(ColumnDefinitions[i].Offset);
            }

            // The closing edge is the actual width, so edge index N is the right border of the
            // grid.
            columnEdgePositions.Add(ActualWidth);

            rowEdgePositions.Clear();
            for (int i = 0; i < RowDefinitions.Count; i++)
            {
                rowEdgePositions.Add(RowDefinitions[i].Offset);
            }

            rowEdgePositions.Add(ActualHeight);
        }

        /// <summary>
        /// The renderer is reported as the last child, which makes it the topmost in z-order.
        /// Children keep their own indices 0..base count-1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // This relies on VisualChildrenCount being overridden to base count + 1. Both
            // overrides must change together.
            if (index == VisualChildrenCount - 1)
                return myRenderer;
            else
                return base.GetVisualChild(index);
        }

        /// <summary>
        /// Adds one slot for the line renderer. A Grid with no children therefore reports 1.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return base.VisualChildrenCount + 1;
            }
        }

        /// <summary>
        /// 0 means "not yet computed". It stays 0 until a window with a presentation source exists,
        /// and lines are drawn with a zero-scaled pen until then.
        /// </summary>
        private double dpiFactor;
        /// <summary>
        /// With VerticalGridLine.pen and HorizontalGridLine.pen all grid lines will be rendered into the renderer visual.
        /// </summary>
        internal virtual void RenderLinesAndFills()
        {
            // The scale factor is looked up only once and cached for the lifetime of the control.
            // Later DPI changes are not picked up.
            if (dpiFactor == 0d)
            {
                // Uses the application's first window rather than the window hosting this grid. A
                // window not yet shown, or already closed, has no presentation source yet.
                Window window = Application.Current == null ? null : Application.Current.Windows.OfType<Window>().FirstOrDefault();
                PresentationSource source = window == null ? null : PresentationSource.FromVisual(window);
                if (source != null)
                {
                    // TransformToDevice.M11 is the device-pixels-per-unit scale. At 144 DPI it is
                    // 1.5, giving dpiFactor 1/1.5 ≈ 0.667.
                    Matrix m = source.CompositionTarget.TransformToDevice;
                    dpiFactor = 1/ m.M11;
                }
            }

            try
            {
                // RenderOpen replaces the previous drawing content, so each call redraws every
                // line from scratch.
                using (DrawingContext drawingContext = myRenderer.RenderOpen())
                {
                    // Cell fills first, so the grid lines are drawn over them.
                    RenderCellFills(drawingContext);
                    RenderGridLines(drawingContext);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Renders the cell fills and adds them to the provided <see cref="DrawingContext"/>
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/> to which the cell fills are added</param>
        protected virtual void RenderCellFills(DrawingContext dc)
        {
            // A fill is skipped when its Row or Column is beyond the last defined row or column.
            // The edge lists hold one more entry than the definitions, so index+1 stays in range.
            foreach (var fill in cellFills)
            {
                // Only the upper bound is checked. A negative Row or Column reaches the indexer.
                if (fill.Column <= ColumnDefinitions.Count - 1 && fill.Row <= RowDefinitions.Count - 1)
                {
                    double y1 = rowEdgePositions[fill.Row];
                    double y2 = rowEdgePositions[fill.Row + 1];
                    double x1 = columnEdgePositions[fill.Column];
                    double x2 = columnEdgePositions[fill.Column + 1];
                    dc.DrawRectangle(fill.Fill, null, new Rect(x1, y1, x2 - x1, y2 - y1));
                }
            }
        }

        /// <summary>
        /// Renders the grid with all lines into the visual
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // OnRender also refreshes offsets and lines, which covers a render pass with no layout
            // change.
            base.OnRender(dc);
            CalculateEdgePositions();
            RenderLinesAndFills();
        }

        /// <summary>
        /// Renders the grid lines and adds them to the provided <see cref="DrawingContext"/>
        /// </summary>
        /// <param name="dc">The <see cref="DrawingContext"/> to which the grid lines are added</param>
        protected virtual void RenderGridLines(DrawingContext dc)
        {
            // Items that are neither vertical nor horizontal lines are ignored.
            foreach (var line in gridLines)
            {
                VerticalGridLine vLine = line as VerticalGridLine;
                HorizontalGridLine hLine = line as HorizontalGridLine;
                if (vLine != null)
                {
                    // ColumnEdge may equal the column count; that edge is the right border at
                    // ActualWidth.
                    if (vLine.ColumnEdge < columnEdgePositions.Count)
                    {
                        // Start and end row edges are clamped to the last edge, the bottom border.
                        // Example: with 3 rows, an EndRowEdge of 10 becomes 3.
                        int startEdge = Math.Min(vLine.StartRowEdge, rowEdgePositions.Count - 1);
                        int endEdge = Math.Min(vLine.EndRowEdge, rowEdgePositions.Count - 1);
                        // A line of zero span in the edge index is skipped. With the defaults of 0
                        // and 0, nothing is drawn.
                        if (startEdge != endEdge)
                        {
                            Point start = new Point(columnEdgePositions[vLine.ColumnEdge], rowEdgePositions[startEdge]);
                            Point end = new Point(columnEdgePositions[vLine.ColumnEdge], rowEdgePositions[endEdge]);
                            // The extensions are in device-independent units and lengthen the line
                            // past its end edges, up and down respectively.
                            start.Y -= vLine.LengthExtension1;
                            end.Y += vLine.LengthExtension2;
                            Pen pen = vLine.pen;
                            // The thickness is scaled by 1/DPI scale so that, for example, a
                            // thickness of 1 stays one physical pixel at 150%. A new Pen is built
                            // so the shared pen stays unscaled.
                            if (dpiFactor != 1d)
                            { 
                                pen = new Pen(vLine.pen.Brush, vLine.pen.Thickness * dpiFactor); 
                            }
                            // Guidelines offset by half the pen width snap the line onto the pixel
                            // grid, which avoids blurred anti-aliased strokes.
                            var guideline = new GuidelineSet();
                            guideline.GuidelinesX.Add(start.X + pen.Thickness / 2d);
                            guideline.GuidelinesY.Add(start.Y - pen.Thickness / 2d);
                            guideline.GuidelinesY.Add(end.Y + pen.Thickness / 2d);
                            dc.PushGuidelineSet(guideline);
                            dc.DrawLine(pen, start, end);
                            dc.Pop();
                        }
                    }
                }
                else if (hLine != null)
                {
                    // Mirror of the vertical case. RowEdge may equal the row count, which is the
                    // bottom border at ActualHeight.
                    if (hLine.RowEdge < rowEdgePositions.Count)
                    {
                        // Column edges are clamped to the right border index, as in the vertical
                        // case.
                        int startEdge = Math.Min(hLine.StartColumnEdge, columnEdgePositions.Count - 1);
                        int endEdge = Math.Min(hLine.EndColumnEdge, columnEdgePositions.Count - 1);
                        if (startEdge != endEdge)
                        {
                            Point start = new Point(columnEdgePositions[startEdge], rowEdgePositions[hLine.RowEdge]);
                            Point end = new Point(columnEdgePositions[endEdge], rowEdgePositions[hLine.RowEdge]);
                            start.X -= hLine.LengthExtension1;
                            end.X += hLine.LengthExtension2;
                            Pen pen = hLine.pen;
                            if (dpiFactor != 1d)
                            {
                                pen = new Pen(hLine.pen.Brush, hLine.pen.Thickness * dpiFactor);
                            }
                            var guideline = new GuidelineSet();
                            guideline.GuidelinesY.Add(start.Y + pen.Thickness / 2d);
                            guideline.GuidelinesX.Add(start.X - pen.Thickness / 2d);
                            guideline.GuidelinesX.Add(end.X + pen.Thickness / 2d);
                            dc.PushGuidelineSet(guideline);
                            dc.DrawLine(pen, start, end);
                            dc.Pop();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Base for a line definition. It keeps a Pen synced with Stroke and StrokeThickness, and the
    /// grid reads that Pen while rendering.
    /// </summary>
    public class GridLine : DependencyObject
    {
        internal GridWithLines parent;
        internal GridWithLines2 parent2;
        internal Pen pen;

        public GridLine()
            : base()
        {
            // The pen is initialised from the dependency-property defaults, thickness 1 and a
            // black brush, since the change callbacks do not fire for defaults.
            pen = new Pen();
            pen.Brush = this.Stroke;
            pen.Thickness = this.StrokeThickness;
        }

        /// <summary>
        /// Gets or sets the stroke thicknes.
        /// </summary>
        /// <value>The stroke thicknes.</value>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="GridLine.StrokeThickness"/> property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(GridLine),
                new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnStrokeThicknessChanged)));

        private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridLine)d).OnStrokeThicknessChanged(e);
        }

        /// <summary>
        /// The shared pen is updated in place, then the owning grid redraws.
        /// </summary>
        protected virtual void OnStrokeThicknessChanged(DependencyPropertyChangedEventArgs e)
        {
            pen.Thickness = this.StrokeThickness;
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                // Removing then re-adding the item raises CollectionChanged twice on that grid's
                // list.
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets the brush.
        /// </summary>
        /// <value>The stroke.</value>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// The identifier for the <see cref="GridLine.Stroke"/> property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(GridLine),
                new FrameworkPropertyMetadata(Brushes.Black, new PropertyChangedCallback(OnStrokeChanged)));

        private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridLine)d).OnStrokeChanged(e);
        }

        protected virtual void OnStrokeChanged(DependencyPropertyChangedEventArgs e)
        {
            pen.Brush = this.Stroke;
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// Gets or sets the extension of the grid line at position 1 (top or left).
        /// </summary>
        /// <value>The length extension 1.</value>
        public double LengthExtension1
        {
            get { return (double)GetValue(LengthExtension1Property); }
            set { SetValue(LengthExtension1Property, value); }
        }

        /// <summary>
        /// The identifier for the <see cref="GridLine.LengthExtension1"/> property.
        /// </summary>
        public static readonly DependencyProperty LengthExtension1Property =
            DependencyProperty.Register("LengthExtension1", typeof(double), typeof(GridLine),
                new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnLengthExtension1Changed)));

        private static void OnLengthExtension1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridLine)d).OnLengthExtension1Changed(e);
        }

        /// <summary>
        /// Extensions are read at render time only, so a redraw is all that is needed here.
        /// </summary>
        protected virtual void OnLengthExtension1Changed(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
        }

        /// <summary>
        /// Gets or sets the extension of the grid line at position 2 (bottom or right)
        /// </summary>
        /// <value>The length extension 2.</value>
        public double LengthExtension2
        {
            get { return (double)GetValue(LengthExtension2Property); }
            set { SetValue(LengthExtension2Property, value); }
        }

        /// <summary>
        /// The identifier for the <see cref="GridLine.LengthExtension2"/> property.
        /// </summary>
        public static readonly DependencyProperty LengthExtension2Property =
            DependencyProperty.Register("LengthExtension2", typeof(double), typeof(GridLine),
                new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnLengthExtension2Changed)));

        private static void OnLengthExtension2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridLine)d).OnLengthExtension2Changed(e);
        }

        protected virtual void OnLengthExtension2Changed(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
        }
    }

    /// <summary>
    /// A vertical line along a column edge, spanning StartRowEdge to EndRowEdge. Edge indices run
    /// from 0 to the column or row count.
    /// </summary>
    public class VerticalGridLine : GridLine
    {
        public VerticalGridLine()
            : base()
        {
        }

        /// <summary>
        /// Number of the column to which the right edge of the line will be drawn. 
        ///	When 0 horizontal, there is no line, as the right egde of the column 0 is the left edge of the grid
        /// </summary>
        /// <value>The column.</value>
        public int ColumnEdge
        {
            get { return (int)GetValue(ColumnEdgeProperty); }
            set { SetValue(ColumnEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="VerticalGridLine.ColumnEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty ColumnEdgeProperty =
            DependencyProperty.Register("ColumnEdge", typeof(int), typeof(VerticalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnColumnEdgeChanged)));

        private static void OnColumnEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VerticalGridLine)d).OnColumnEdgeChanged(e);
        }

        protected virtual void OnColumnEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// The row from which on the <see cref="VerticalGridLine"/> should start
        /// </summary>
        public int StartRowEdge
        {
            get { return (int)GetValue(StartRowEdgeProperty); }
            set { SetValue(StartRowEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="VerticalGridLine.StartRowEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty StartRowEdgeProperty =
            DependencyProperty.Register("StartRowEdge", typeof(int), typeof(VerticalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnStartRowEdgeChanged)));

        private static void OnStartRowEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VerticalGridLine)d).OnStartRowEdgeChanged(e);
        }

        protected virtual void OnStartRowEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// The row on the bottom on which the <see cref="VerticalGridLine"/> should end
        /// </summary>
        public int EndRowEdge
        {
            get { return (int)GetValue(EndRowEdgeProperty); }
            set { SetValue(EndRowEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="VerticalGridLine.EndRowEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty EndRowEdgeProperty =
            DependencyProperty.Register("EndRowEdge", typeof(int), typeof(VerticalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnEndRowEdgeChanged)));

        private static void OnEndRowEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VerticalGridLine)d).OnEndRowEdgeChanged(e);
        }

        protected virtual void OnEndRowEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }
    }

    /// <summary>
    /// A horizontal line along a row edge, spanning StartColumnEdge to EndColumnEdge.
    /// </summary>
    public class HorizontalGridLine : GridLine
    {
        public HorizontalGridLine()
            : base()
        { }

        /// <summary>
        /// The row number to which the right edge of the line will be drawn. 
        /// When 0 horizontal, there is no line, as the bottom egde of the row 0 is the top edge of the grid.
        /// </summary>
        /// <value>The row.</value>
        public int RowEdge
        {
            get { return (int)GetValue(RowEdgeProperty); }
            set { SetValue(RowEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="HorizontalGridLine.RowEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty RowEdgeProperty =
            DependencyProperty.Register("RowEdge", typeof(int), typeof(HorizontalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnRowEdgeChanged)));

        private static void OnRowEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HorizontalGridLine)d).OnRowEdgeChanged(e);
        }

        protected virtual void OnRowEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// The column from which on the <see cref="HorizontalGridLine"/> should start
        /// </summary>
        public int StartColumnEdge
        {
            get { return (int)GetValue(StartColumnEdgeProperty); }
            set { SetValue(StartColumnEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="HorizontalGridLine.StartColumnEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty StartColumnEdgeProperty =
            DependencyProperty.Register("StartColumnEdge", typeof(int), typeof(HorizontalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnStartColumnEdgeChanged)));

        private static void OnStartColumnEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HorizontalGridLine)d).OnStartColumnEdgeChanged(e);
        }

        protected virtual void OnStartColumnEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }

        /// <summary>
        /// The column on the bottom on which the <see cref="HorizontalGridLine"/> should end
        /// </summary>
        public int EndColumnEdge
        {
            get { return (int)GetValue(EndColumnEdgeProperty); }
            set { SetValue(EndColumnEdgeProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="HorizontalGridLine.EndColumnEdge"/> property.
        /// </summary>
        public static readonly DependencyProperty EndColumnEdgeProperty =
            DependencyProperty.Register("EndColumnEdge", typeof(int), typeof(HorizontalGridLine),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnEndColumnEdgeChanged)));

        private static void OnEndColumnEdgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HorizontalGridLine)d).OnEndColumnEdgeChanged(e);
        }

        protected virtual void OnEndColumnEdgeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
            if (parent2 != null)
            {
                parent2.GridLines.Remove(this);
                parent2.GridLines.Add(this);
            }
        }
    }

    /// <summary>
    /// Describes one cell background. It is a FrameworkElement but is never added to the grid's
    /// visual children.
    /// </summary>
    public class GridCellFill : FrameworkElement
    {
        internal GridWithLines parent;

        /// <summary>
        /// The background brush for the grid cell at the defined position
        /// </summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="GridCellFill.Fill"/> property.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(GridCellFill),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnFillChanged)));

        private static void OnFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridCellFill)d).OnFillChanged(e);
        }

        protected virtual void OnFillChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
        }

        /// <summary>
        /// Column of the cell to fill
        /// </summary>
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="GridCellFill.Column"/> property.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(int), typeof(GridCellFill),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnColumnChanged)));

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridCellFill)d).OnColumnChanged(e);
        }

        protected virtual void OnColumnChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
        }

        /// <summary>
        /// Row of the cell to fill
        /// </summary>
        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        /// <summary>
        /// The identified for the <see cref="GridCellFill.Row"/> property.
        /// </summary>
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.Register("Row", typeof(int), typeof(GridCellFill),
                new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnRowChanged)));

        private static void OnRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridCellFill)d).OnRowChanged(e);
        }

        protected virtual void OnRowChanged(DependencyPropertyChangedEventArgs e)
        {
            if (parent != null)
            {
                parent.RenderLinesAndFills();
            }
        }
    }
}
