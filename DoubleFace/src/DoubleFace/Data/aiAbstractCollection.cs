/*
 * Keeps items in the order they were added or inserted, in one private ArrayList. Every member
 * forwards to that list, so indexes start at zero and an out-of-range index throws as ArrayList
 * does. The indexer casts each stored item back to ICollectionItem.
 */
namespace ZalvaVo.DoubleFace.Data
{
	using System.Collections;

	/// <summary>
	/// Base of the data providers' ordered collections of items
	/// </summary>
	public abstract class aiAbstractCollection : IEnumerable
	{
		public int Count
		{
			get { return m_items.Count; }
		}

		public ICollectionItem this[int index]
		{
			get { return (ICollectionItem)m_items[index]; }
		}

		public void Add(ICollectionItem item)
		{
			m_items.Add(item);
		}

		public void Insert(int index, ICollectionItem item)
		{
			m_items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			m_items.RemoveAt(index);
		}

		public virtual void Clear()
		{
			m_items.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		private ArrayList m_items = new ArrayList();
	}
}
