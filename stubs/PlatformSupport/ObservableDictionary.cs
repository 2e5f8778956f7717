// Stand-in for PlatformSupport.Collections.ObjectModel.ObservableDictionary (a community observable
// dictionary): a dictionary that raises CollectionChanged and PropertyChanged when items are added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace PlatformSupport.Collections.ObjectModel
{
	public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		private readonly Dictionary<TKey, TValue> m_dictionary = new Dictionary<TKey, TValue>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public int Count { get { return m_dictionary.Count; } }

		public TValue this[TKey key] { get { return m_dictionary[key]; } }

		public void Add(TKey key, TValue value)
		{
			m_dictionary.Add(key, value);
			changed(new List<KeyValuePair<TKey, TValue>> { new KeyValuePair<TKey, TValue>(key, value) });
		}

		/// <summary>
		/// Adds every item, refusing the whole range if a key is already present.
		/// </summary>
		public void AddRange(IDictionary<TKey, TValue> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			if (items.Count == 0)
			{
				return;
			}
			if (items.Keys.Any(m_dictionary.ContainsKey))
			{
				throw new ArgumentException("An item with the same key has already been added.");
			}
			foreach (KeyValuePair<TKey, TValue> item in items)
			{
				m_dictionary.Add(item.Key, item.Value);
			}
			changed(items.ToList());
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return m_dictionary.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_dictionary.GetEnumerator(); }

		private void changed(List<KeyValuePair<TKey, TValue>> added)
		{
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
			}
			if (PropertyChanged != null)
			{
				// Only Count and Item[] are announced in this stub; the community dictionary also
				// raises PropertyChanged for Keys and Values after an add.
				PropertyChanged(this, new PropertyChangedEventArgs("Count"));
				PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
			}
		}
	}
}
