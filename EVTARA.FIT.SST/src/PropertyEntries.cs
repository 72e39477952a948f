/*
 * Read-only pairs yielded when enumerating property containers: a list entry holds a value and its
 * SSTType, and a map entry adds the property name.
 */
using System;

namespace EVTARA.FIT.SST
{
	public struct PropertyListEntry
	{
		public readonly object Value;
		public readonly SSTType Type;

		public PropertyListEntry(object value, SSTType type)
		{
			this.Value = value;
			this.Type = type;
		}
	}

	public struct PropertyMapEntry
	{
		public readonly string Name;
		public readonly object Value;
		public readonly SSTType Type;

		public PropertyMapEntry(string name, object value, SSTType type)
		{
			this.Name = name;
			this.Value = value;
			this.Type = type;
		}
	}
}
