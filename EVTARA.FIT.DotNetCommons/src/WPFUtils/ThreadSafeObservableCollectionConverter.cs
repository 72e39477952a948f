using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
	/// <summary>
	/// Convert an INotifyCollectionChanged interface into a ReadOnlyObservableCollection that can be used
	/// as the source of a binding.  This class is designed to be thread safe.  In other words, the source
	/// collection may be modified by another thread and the changes will be reflected in the bound
	/// ReadOnlyObservableCollection. 
	/// </summary>
	/// <example>
	/// &lt;local:ThreadSafeObservableCollectionConverter Source="{Binding SomeCollection}" x:Key="converter" /&gt;
	/// </example>
	public class ThreadSafeObservableCollectionConverter : IValueConverter
	{
		/// <summary>
		/// Instantiates a converter.
		/// </summary>
		public ThreadSafeObservableCollectionConverter()
		{
			// The read-only wrapper is created once and returned for every source. Bindings
			// therefore keep one instance while the contents are swapped.
			_target = new ObservableCollection<object>();
			_readOnlyTarget = new ReadOnlyObservableCollection<object>(_target);
		}

		/// <summary>
		/// Converts the underlying ObservableCollection to a ReadOnlyObservableCollection;
		/// </summary>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			SetSource(value);
			// Values that SetSource did not keep are handed back unconverted, so a null binding
			// value passes through as null.
			if (_source == null)
			{
				return value;
			}
			return _readOnlyTarget;
		}

		/// <summary>
		/// Does nothing, read-only.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Sets the source collection to the converter and initializes the collection.
		/// </summary>
		/// <param name="source"></param>
		private void SetSource(object source)
		{
			// WPF may call Convert repeatedly with the same collection. Returning early avoids
			// re-copying the items and subscribing twice.
			if (source == _source)
			{
				return;
			}

			// This suppresses change handling while the target is rebuilt. The flag is reset in
			// finally even if enumeration throws.
			_collectionChanging = true;
			try
			{
				if (_source != null)
				{
					if (_source is INotifyCollectionChanged)
					{
						((INotifyCollectionChanged)_source).CollectionChanged -= source_CollectionChanged;
					}
					_target.Clear();
				}

				_source = source;
				// Only sources that raise change notifications are mirrored. Any other value still
				// gets stored, but the target stays empty.
				if ((_source != null) && (_source is INotifyCollectionChanged))
				{
					if (_source is IEnumerable)
					{
						foreach (object o in (IEnumerable)_source)
						{
							_target.Add(o);
						}
					}
					((INotifyCollectionChanged)_source).CollectionChanged += source_CollectionChanged;
				}
			}
			finally
			{
				_collectionChanging = false;
			}
		}

		/// <summary>
		/// Gets the WPF dispatcher.
		/// </summary>
		/// <value>The dispatcher.</value>
		private Dispatcher Dispatcher
		{
			get
			{
				// The dispatcher is taken lazily from the running application. Without an
				// application, changes are applied on whatever thread raises them.
				if (_dispatcher == null && Application.Current != null)
				{
					_dispatcher = Application.Current.Dispatcher;
				}

				return _dispatcher;
			}
		}

		/// <summary>
		/// Handles changed to the underlying collection.
		/// This method should only be called when the collection is changing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if ((Dispatcher != null) && (!Dispatcher.CheckAccess()))
			{
				// The call is marshalled synchronously, so the source's thread waits until the UI
				// copy matches. The handler then re-enters on the UI thread.
				Dispatcher.Invoke((Action<object, NotifyCollectionChangedEventArgs>)source_CollectionChanged, sender, e);
				return;
			}

			// This ignores changes raised while a copy or update is already in progress, which
			// would otherwise be applied twice.
			if (_collectionChanging)
			{
				return;
			}

			_collectionChanging = true;

			try
			{
				// Adjust the target collection to be identical to source:
				switch (e.Action)
				{
				case NotifyCollectionChangedAction.Replace:
					if (e.NewItems != null)
					{
						int index = e.NewStartingIndex;
						foreach (object o in e.NewItems)
						{
							_target[index++] = o;
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Move:
					// Removed items are deleted at their old index before new items are inserted
					// at their new index. For a Move of one item from 2 to 5, that means
					// RemoveAt(2) then Insert(5).
					if (e.OldItems != null)
					{
						int index = e.OldStartingIndex;
						foreach (object o in e.OldItems)
						{
							_target.RemoveAt(index++);
						}
					}
					if (e.NewItems != null)
					{
						int index = e.NewStartingIndex;
						foreach (object o in e.NewItems)
						{
							_target.Insert(index++, o);
						}
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					// A reset carries no item details, so the whole target is rebuilt from the
					// current source contents.
					_target.Clear();
					if (_source is IEnumerable)
					{
						foreach (object o in (IEnumerable)_source)
						{
							_target.Add(o);
						}
					}
					break;
				}
			}
			finally
			{
				// Even if an exception is thrown out of Collection changed, we need to reset this
				// flag back to false to make sure we don't poop out on future collection updates
				_collectionChanging = false;
			}
		}

		private object _source;
		private ObservableCollection<object> _target;
		private ReadOnlyObservableCollection<object> _readOnlyTarget;
		private bool _collectionChanging;
		private Dispatcher _dispatcher;
	}
}
