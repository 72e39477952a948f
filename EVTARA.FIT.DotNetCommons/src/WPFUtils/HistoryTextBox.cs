/*
 * Text box that remembers earlier entries: the text is captured on Enter or on losing focus,
 * depending on CaptureMode, and the Up and Down keys step through the list, wrapping at both ends.
 * A captured entry moves to the end of the list without duplicates, and the index then points one
 * past the last item, so the next Up shows the newest entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public class HistoryTextBox : TextBox
	{
		#region Dependency properties

		public HistoryItemCaptureMode CaptureMode
		{
			get { return (HistoryItemCaptureMode)GetValue(CaptureModeProperty); }
			set { SetValue(CaptureModeProperty, value); }
		}

		public static readonly DependencyProperty CaptureModeProperty =
			DependencyProperty.Register("CaptureMode", typeof(HistoryItemCaptureMode), typeof(HistoryTextBox),
				new FrameworkPropertyMetadata(HistoryItemCaptureMode.OnEnterKey));

		#endregion

		IList<string> _items = new List<string>();
		/// <summary>
		/// Ranges from 0 to _items.Count; the value Count means no item is selected yet.
		/// </summary>
		int _curIndex;
		
		public HistoryTextBox()
		{
		}

		public IList<string> HistoryItems
		{
			get
			{
				return _items;
			}
			set
			{
				if(_items != value)
				{
					_items = value;
					// Resetting to Count makes the next Up show the last item of the new list.
					_curIndex = _items.Count;
				}
			}
		}

		public void Capture()
		{
			AddHistoryItem(Text);
		}

		public int CurrentItemIndex
		{
			get
			{
				return _curIndex;
			}
			set
			{
				// Wraps around: with 3 items, stepping up from 0 gives -1, then 2; stepping down
				// from 2 gives 3, then 0; starting from 3 (none selected), Up gives 2. An empty
				// list pins the index at 0 and leaves the text alone.
				if(_curIndex != value)
				{
					_curIndex = value;

					if(_items.Count == 0)
					{
						_curIndex = 0;
						return;
					}

					while(_curIndex < 0)
						_curIndex += _items.Count;

					if(_curIndex >= _items.Count)
						_curIndex = 0;

					var newText = _items[CurrentItemIndex];
					// The new text is applied through the dispatcher rather than set in place.
					this.Dispatcher.BeginInvoke((Action)(() => { Text = newText; }));
				}
			}
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);

			if(CaptureMode == HistoryItemCaptureMode.OnLostFocus)
			{
				Capture();
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			switch(e.Key)
			{
				case Key.Return:
					if(CaptureMode == HistoryItemCaptureMode.OnEnterKey)
					{
						Capture();
					}
					break;

				case Key.Up:
					// The key is not marked handled, so the TextBox still processes the arrow
					// itself.
					CurrentItemIndex--;
					break;

				case Key.Down:
					CurrentItemIndex++;
					break;
			}
		}

		private void AddHistoryItem(string item)
		{
			if(MiscUtils.IsNullOrWhiteSpace(item))
				return;

			//Remove and add the item to make sure it is at the end
			_items.Remove(item);

			_items.Add(item);
			_curIndex = _items.Count;
		}
	}
}
