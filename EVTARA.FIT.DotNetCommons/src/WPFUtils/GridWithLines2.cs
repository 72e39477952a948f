/*
 * Draws separator lines on a Grid by turning each horizontal or vertical line object added to
 * GridLines into a Border child that spans the cells along the line's edge. The nested collection
 * keeps the line objects in a list and also maps each drawn line to its Border. Remove, RemoveAt,
 * the indexer and Clear use that map to take the matching Border out of the grid's Children.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Windows;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
  public class GridWithLines2 : Grid
  {
    /// <summary>
    /// Each mutating member updates both the stored list and the parent's Children, so the drawn
    /// Borders stay in step with the lines.
    /// </summary>
    class GridLineCollection : IList
    {
      public GridLineCollection(GridWithLines2 parent)
      {
        m_list = new List<GridLine>();
        map = new Dictionary<GridLine, Border>();
        m_parent = parent;
      }

      #region Implementation of IList

      /// <summary>
      /// The line is drawn first and then stored, and the index comes from the underlying list. A
      /// value that is neither a horizontal nor a vertical line is stored with no Border.
      /// </summary>
      public int Add(object value)
      {
        AddGridLine(value);
        return m_list.Add(value);
      }

      private void AddGridLine(object value)
      {
        HorizontalGridLine horzLine = value as HorizontalGridLine;
        VerticalGridLine vertLine = value as VerticalGridLine;
        if (horzLine != null)
          AddHorizontalLine(horzLine);
        else if (vertLine != null)
          AddVerticalLine(vertLine);
      }

      /// <summary>
      /// Edges are grid boundaries counted from 0, so edge r lies below row r-1. Edge 0 gets a top
      /// border on row 0, and any other edge gets a bottom border on the row above it. For example,
      /// RowEdge 3 with column edges 1 to 4 gives row 2, column 1, span 3. A line whose end edge is
      /// not after its start edge is stored but not drawn.
      /// </summary>
      private void AddHorizontalLine(HorizontalGridLine line)
      {
        if (line.EndColumnEdge <= line.StartColumnEdge)
          return;

        Border border = new Border();
        border.BorderBrush = line.Stroke;
        border.SnapsToDevicePixels = true;
        if (line.RowEdge == 0)
        {
          border.BorderThickness = new Thickness(0, line.StrokeThickness, 0, 0);
          border.Margin = new Thickness(-line.StrokeThickness / 2);          
        }
        else
        {
          // We've only got 1 each of top and bottom style
          border.BorderThickness = new Thickness(0, 0, 0, line.StrokeThickness);
          border.Margin = new Thickness(-line.StrokeThickness);
        }

        

        Grid.SetRow(border, line.RowEdge > 0 ? line.RowEdge - 1 : 0);
        Grid.SetColumn(border, line.StartColumnEdge);
        Grid.SetColumnSpan(border, line.EndColumnEdge - line.StartColumnEdge);

        // Inserting at index 0 places the Border before existing children, so at equal ZIndex it
        // renders beneath the cell content.
        m_parent.Children.Insert(0, border);
        map[line] = border;
        line.parent2 = m_parent;
      }

      /// <summary>
      /// This uses the horizontal scheme with rows and columns swapped. Edge 0 gets a left border
      /// on column 0, and edge c gets a right border on column c-1, spanning EndRowEdge minus
      /// StartRowEdge rows.
      /// </summary>
      private void AddVerticalLine(VerticalGridLine line)
      {
        if (line.EndRowEdge <= line.StartRowEdge)
          return;

        Border border = new Border();
        border.BorderBrush = line.Stroke;
        border.SnapsToDevicePixels = true;
        if (line.ColumnEdge == 0)
        {
          border.BorderThickness = new Thickness(line.StrokeThickness, 0, 0, 0);
          border.Margin = new Thickness(-line.StrokeThickness / 2);
          
        }
        else
        {
          // We've only got 1 each of left and right style
          border.BorderThickness = new Thickness(0, 0, line.StrokeThickness, 0);
          border.Margin = new Thickness(-line.StrokeThickness / 2);
        }

        Grid.SetColumn(border, line.ColumnEdge > 0 ? line.ColumnEdge - 1 : 0);
        Grid.SetRow(border, line.StartRowEdge);
        Grid.SetRowSpan(border, line.EndRowEdge - line.StartRowEdge);

        m_parent.Children.Insert(0, border);
        map[line] = border;
        line.parent2 = m_parent;
      }

      /// <summary>
      /// Only mapped Borders are removed from Children, so lines that were never drawn leave
      /// nothing behind.
      /// </summary>
      public void Clear()
      {
        foreach (UIElement border in map.Values)
          m_parent.Children.Remove(border);
        m_list.Clear();
        map.Clear();
      }

      public bool Contains(object value)
      {
        return m_list.Contains(value);
      }

      public int IndexOf(object value)
      {
        return m_list.IndexOf(value);
      }

      public void Insert(int index, object value)
      {
        AddGridLine(value);
        m_list.Insert(index, value);
      }

      public bool IsFixedSize
      {
        get { return m_list.IsFixedSize; }
      }

      public bool IsReadOnly
      {
        get { return m_list.IsReadOnly; }
      }

      public void Remove(object value)
      {
        if (map.ContainsKey((GridLine) value))
        {
          m_parent.Children.Remove(map[(GridLine) value]);
          map.Remove((GridLine) value);
        }
        m_list.Remove(value);
      }

      /// <summary>
      /// An index at or past Count is ignored silently. Otherwise the line's Border is removed
      /// before its list entry.
      /// </summary>
      public void RemoveAt(int index)
      {
        if (index >= m_list.Count)
          return;

        GridLine line = (GridLine) m_list[index];
        if (line != null && map.ContainsKey(line))
        {
          m_parent.Children.Remove(map[line]);
          map.Remove(line);
        }
        m_list.RemoveAt(index);
      }

      public object this[int index]
      {
        get
        {
          return m_list[index];
        }
        // Within range, the old line's Border is replaced by a newly drawn one before the slot is
        // overwritten.
        set
        {
          if (index >= 0 && index < m_list.Count)
          {
            GridLine line = (GridLine) m_list[index];
            if (line != null && map.ContainsKey(line))
            {
              m_parent.Children.Remove(map[line]);
              map.Remove(line);
            }
            AddGridLine(value);
          }

          m_list[index] = value;
        }
      }

      #endregion

      #region Implementation of ICollection

      public void CopyTo(Array array, int index)
      {
        m_list.CopyTo(array, index);
      }

      public int Count
      {
        get { return m_list.Count; }
      }

      public bool IsSynchronized
      {
        get { return m_list.IsSynchronized; }
      }

      public object SyncRoot
      {
        get { return m_list.SyncRoot; }
      }

      #endregion

      #region Implementation of IEnumerable

      public IEnumerator GetEnumerator()
      {
        return m_list.GetEnumerator();
      }

      #endregion
      private IList m_list;
      private GridWithLines2 m_parent;
      /// <summary>
      /// Only drawn lines have an entry here.
      /// </summary>
      private IDictionary<GridLine, Border> map;
    }


    private GridLineCollection gridLines;

    public GridWithLines2()
    {
      gridLines = new GridLineCollection(this);
      cellFills = new ObservableCollection<GridCellFill>();
    }

    /// <summary>
    /// Adding through this property draws the line at once.
    /// </summary>
    public IList GridLines
    {
      get { return gridLines; }
    }

    protected ObservableCollection<GridCellFill> cellFills;
    public IList GridCellFills
    {
      get
      {
        return cellFills;
      }
    }
  }
}
