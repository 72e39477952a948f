/*
 * Text box for entering a file path by paste or drag-and-drop, with select-all on triple click.
 * Paste is handled by its own command binding: the first entry of a clipboard file list wins,
 * otherwise plain text is used. While something is dragged over the box, its Background and
 * BorderBrush switch to the highlight brushes and are cleared on leave or drop; setting a
 * highlight brush to null turns that part off.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	public class FileSystemTextBox : TextBox
	{
		#region Dependency properties

		public Brush DragOverHighlightBackground
		{
			get { return (Brush)GetValue(DragOverHighlightBackgroundProperty); }
			set { SetValue(DragOverHighlightBackgroundProperty, value); }
		}

		public static readonly DependencyProperty DragOverHighlightBackgroundProperty =
			DependencyProperty.Register("DragOverHighlightBackground", typeof(Brush), typeof(FileSystemTextBox),
				new FrameworkPropertyMetadata(Brushes.AliceBlue));

		public Brush DragOverHighlightBorderBrush
		{
			get { return (Brush)GetValue(DragOverHighlightBorderBrushProperty); }
			set { SetValue(DragOverHighlightBorderBrushProperty, value); }
		}

		public static readonly DependencyProperty DragOverHighlightBorderBrushProperty =
			DependencyProperty.Register("DragOverHighlightBorderBrush", typeof(Brush), typeof(FileSystemTextBox),
				new FrameworkPropertyMetadata(Brushes.Blue));

		#endregion

		public FileSystemTextBox()
		{
			// A binding on the instance is found before the TextBox's built-in Paste handling, so
			// pasting replaces the whole text rather than inserting at the caret.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, paste_Executed));
			AllowDrop = true;
		}

		void paste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			StringCollection fileList = Clipboard.GetFileDropList();
			// With several files copied, only the first path is taken.
			if(fileList.Count > 0)
			{
				((TextBox)sender).Text = fileList[0];
				return;
			}

			// GetText gives an empty string, never null, when the clipboard holds no text.
			string txt = Clipboard.GetText();
		    if(!string.IsNullOrEmpty(txt)) ((TextBox)sender).Text = txt;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			if(e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// With several files dropped, only the first path is kept.
				string[] files = ((string[])e.Data.GetData(DataFormats.FileDrop));
				if(files.Length > 0)
					Text = files[0];
			}

			// ClearValue removes the local value, so the background falls back to what the style
			// or default supplies rather than to any value set before the drag.
			if(DragOverHighlightBackground != null)
				ClearValue(TextBox.BackgroundProperty);
			if(DragOverHighlightBorderBrush != null)
				ClearValue(TextBox.BorderBrushProperty);
		}

		protected override void OnPreviewDragEnter(DragEventArgs e)
		{
			base.OnPreviewDragEnter(e);
			if(DragOverHighlightBackground != null)
				Background = DragOverHighlightBackground;
			if(DragOverHighlightBorderBrush != null)
				BorderBrush = DragOverHighlightBorderBrush;
		}

		protected override void OnPreviewDragLeave(DragEventArgs e)
		{
			base.OnPreviewDragLeave(e);
			if(DragOverHighlightBackground != null)
				ClearValue(TextBox.BackgroundProperty);
			if(DragOverHighlightBorderBrush != null)
				ClearValue(TextBox.BorderBrushProperty);
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			base.OnPreviewDragOver(e);
			// Marking the event handled keeps the TextBox's built-in text drag handling from
			// rejecting file data, which lets file drops reach OnDrop.
			e.Handled = true;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);
			
			if(e.ClickCount == 3)
				this.Dispatcher.BeginInvoke(new Action(this.SelectAll), System.Windows.Threading.DispatcherPriority.Background);
		}


	}
}
