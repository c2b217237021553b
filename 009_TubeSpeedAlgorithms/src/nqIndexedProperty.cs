using System;

namespace TubeSpeedAlgorithms
{
	/// <summary>
	/// Stands for a C++/CLI indexed property (get_X(int) / set_X(int, value)), so C# callers can
	/// write filter.MinAreaWidth[i] as before. A read-only property has no setter.
	/// </summary>
	public sealed class nqIndexedProperty
	{
		private readonly Func<int, int> m_Get;

		private readonly Action<int, int> m_Set;

		internal nqIndexedProperty(Func<int, int> get, Action<int, int> set)
		{
			m_Get = get;
			m_Set = set;
		}

		public int this[int index]
		{
			get
			{
				return m_Get(index);
			}
			set
			{
				m_Set(index, value);
			}
		}
	}
}
