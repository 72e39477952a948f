/*
 * Pairs an item with a selected flag for data binding, raising PropertyChanged for IsSelected only
 * when the value changes. Item can be replaced only by subclasses.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
	public class ItemSelection<T> : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		public ItemSelection(T item) { Item = item; }
		/// <summary>
		/// Sets the field directly, so no event is raised for the initial state.
		/// </summary>
		public ItemSelection(T item, bool isSelected) { Item = item; _isSelected = isSelected; }

		private bool _isSelected = false;
		public T Item { get; protected set; }
		public bool IsSelected
		{
			get { return _isSelected; }
			set 
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					NotifyPropertyChanged("IsSelected");
				}
			}
		}
	}
}
