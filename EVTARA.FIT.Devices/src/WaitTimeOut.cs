using System;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Wraps a millisecond count and converts to and from int implicitly. Never, Forever and
	/// Default are the values 0, -1 and Int32.MinValue. Equality compares only the value, so new
	/// WaitTimeOut(0) == Never.
	/// </summary>
	public struct WaitTimeOut
	{
		#region Data members

		public static readonly WaitTimeOut Never = new WaitTimeOut(0);
		/// <summary>
		/// -1 is the same value as Timeout.Infinite, so it can be passed straight to wait calls.
		/// </summary>
		public static readonly WaitTimeOut Forever = new WaitTimeOut(-1);
		public static readonly WaitTimeOut Default = new WaitTimeOut(Int32.MinValue);

		private int _value;

		#endregion // Data members

		#region Construction

		public WaitTimeOut(int value)
		{
			_value = value;
		}

		#endregion // Construction

		#region Properties

		public int Value
		{
			get
			{
				return _value;
			}
		}

		#endregion // Properties

		#region Operators

		public static implicit operator int(WaitTimeOut t)
		{
			return t.Value;
		}

		public static implicit operator WaitTimeOut(int i)
		{
			return new WaitTimeOut(i);
		}

		public static bool operator == (WaitTimeOut t0, WaitTimeOut t1)
		{
			return t0.Value == t1.Value;
		}

		public static bool operator != (WaitTimeOut t0, WaitTimeOut t1)
		{
			return !(t0.Value == t1.Value);
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is WaitTimeOut)
			{
				return _value == ((WaitTimeOut)obj)._value;
			}
			// A boxed int is compared by its value, so new WaitTimeOut(5).Equals(5) is true.
			return _value.Equals(obj);
		}

		public override string ToString()
		{
			return _value.ToString();
		}

		#endregion // Operators
	}
}
