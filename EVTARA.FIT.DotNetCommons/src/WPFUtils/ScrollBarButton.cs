/*
 * Builds a thin button that borrows the look of a scroll bar's arrow button. A ScrollBar sits in
 * the same grid only so that, once loaded, the style of a RepeatButton inside its template can be
 * copied onto the control's own RepeatButton. The scroll bar is then collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    //Thin button for scrollbar like buttons
    public class ScrollBarButton : UserControl
    {
        ScrollBar scrollBar;
        RepeatButton repeateButton;
        Grid grid;

        public ScrollBarButton()
        {
            grid = new Grid();
            Content = grid;

            scrollBar = new ScrollBar();
            grid.Children.Add(scrollBar);
            scrollBar.Orientation = Orientation.Vertical;
            Loaded += this_Loaded;

            repeateButton = new RepeatButton ();
            grid.Children.Add(repeateButton);
        }

        void this_Loaded(object sender, RoutedEventArgs e)
        {
            RepeatButton btnStyle = null;

            // Runs on Loaded because the scroll bar's template children only appear in the visual
            // tree after the template is applied. The break leaves only the inner loop, so a
            // RepeatButton in a later Grid child replaces an earlier pick.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(scrollBar); ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(scrollBar, i);

                if (child is Grid)
                {
                    foreach (UIElement  ui in ((Grid)child).Children)
                    {
                        if (ui is RepeatButton)
                        {
                            btnStyle = ui as RepeatButton;
                            break;
                        }
                    }
                }
            }

            // When no RepeatButton is found, the button shows the text "Failed" instead of taking
            // a style.
            if (btnStyle != null)
                repeateButton.Style = btnStyle.Style;
            else
                repeateButton.Content = "Failed";

            scrollBar.Visibility = Visibility.Collapsed;
        }
    }
}
