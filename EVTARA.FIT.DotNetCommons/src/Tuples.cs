/*
 * Immutable two- and three-value holders whose items are set once in the constructor and exposed
 * through read-only properties.
 */
using System;

namespace EVTARA.FIT.DotNetCommons
{
	/// <summary>
	/// Binary serialization of an instance also requires the item values themselves to be
	/// serializable.
	/// </summary>
	[Serializable]
	public class Pair<T1,T2>
	{
		private readonly T1 m_Item1;
		public T1 Item1 { get { return m_Item1; } }
		
		private readonly T2 m_Item2;
		public T2 Item2 { get { return m_Item2; } }

		public Pair(T1 item1, T2 item2)
		{
			m_Item1 = item1;
			m_Item2 = item2;
		}
	}

	[Serializable]
	public class Triplet<T1, T2, T3>
	{
		private readonly T1 m_Item1;
		public T1 Item1 { get { return m_Item1; } }

		private readonly T2 m_Item2;
		public T2 Item2 { get { return m_Item2; } }

		private readonly T3 m_Item3;
		public T3 Item3 { get { return m_Item3; } }

		public Triplet(T1 item1, T2 item2, T3 item3)
		{
			m_Item1 = item1;
			m_Item2 = item2;
			m_Item3 = item3;
		}
	}
}
