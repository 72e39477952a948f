using System;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// A panel that shows one child at a time, its Content, and plays its Transition when the
    /// content changes. All children take the panel's whole area; the old child is removed once
    /// the transition reports AnimationCompleted, or at once when there is no transition.
    /// </summary>
    public class TransitionPanel : Grid
    {
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(ITransition), typeof(TransitionPanel), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(TransitionPanel),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContentChanged)));

        /// <summary>
        /// The transition played between the old and the new content. May be null.
        /// </summary>
        public ITransition Transition
        {
            get { return (ITransition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        /// <summary>
        /// The child currently shown.
        /// </summary>
        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransitionPanel)d).OnContentChanged((UIElement)e.OldValue, (UIElement)e.NewValue);
        }

        protected virtual void OnContentChanged(UIElement oldChild, UIElement newChild)
        {
            ITransition transition = this.Transition;

            if (newChild != null && !Children.Contains(newChild))
            {
                // The new child goes above the old one unless the transition wants it below.
                if (oldChild != null && transition != null && !transition.NewChildOverOld)
                {
                    Children.Insert(Math.Max(0, Children.IndexOf(oldChild)), newChild);
                }
                else
                {
                    Children.Add(newChild);
                }
            }

            if (transition == null || newChild == null)
            {
                if (oldChild != null)
                {
                    Children.Remove(oldChild);
                }
                return;
            }

            EventHandler completed = null;
            completed = delegate(object sender, EventArgs e)
            {
                transition.AnimationCompleted -= completed;
                // The old child may have been made the content again while the animation ran.
                if (oldChild != null && oldChild != this.Content)
                {
                    Children.Remove(oldChild);
                }
            };
            transition.AnimationCompleted += completed;
            transition.BeginAnimation(this, oldChild, newChild);
        }
    }
}
