/*
 * Dictionary keyed by T1 whose values are inner dictionaries keyed by T2. Its indexer adds an
 * empty inner dictionary for any missing key.
 */
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
	public new Dictionary<T2, T3> this[T1 key]
	{
		get
		{
			if (!ContainsKey(key))
				Add(key, new Dictionary<T2, T3>());
			Dictionary<T2, T3> d;
			TryGetValue(key, out d);
			return d;
		}
	}
	
	public bool ContainsKey(T1 key1, T2 key2)
	{
		Dictionary<T2, T3> d;
		TryGetValue(key1, out d);
		if (d == null) return false;
		return d.ContainsKey(key2);
	}
}
