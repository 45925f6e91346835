/*
 * Compares, merges and deduplicates dictionaries by their keys and values, with CompareForEquals
 * as the equality test that both RemoveDuplicates overloads build on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Helpers
{
	public static class DictionaryExtensions
	{
		public static Dictionary<T1, T2> Merge<T1, T2>(this Dictionary<T1, T2> One, Dictionary<T1, T2> Two)
		{
			if (One == null || Two == null)
			{
				throw new ArgumentNullException(ExtensionsTr.Translate("Two dictionaries are required for the merge action."));
			}

			var merged = new Dictionary<T1, T2>();

			// One is copied first and Two second, so on a shared key the value from Two wins:
			// {a:1,b:2} merged with {b:3} gives {a:1,b:3}, and neither input is changed.
			One.ToList().ForEach(kv => merged[kv.Key] = kv.Value);
			Two.ToList().ForEach(kv => merged[kv.Key] = kv.Value);


			return merged;
		}

		/// <summary>
		/// Equal counts plus every key of One found in Two with an object.Equals-equal value are
		/// enough, since a same-size Two can then hold no other keys; nested dictionaries or lists
		/// used as values compare by reference.
		/// </summary>
		public static bool CompareForEquals<T1, T2>(this Dictionary<T1, T2> One, Dictionary<T1, T2> Two)
		{
			if (One == null || Two == null)
				return false;

			if (One.Count != Two.Count)
				return false;

			foreach (var item in One)
			{
				if (!Two.ContainsKey(item.Key))
					return false;

				if (!object.Equals(Two[item.Key], item.Value))
					return false;

			}

			return true;
		}


		public static List<Dictionary<string, object>> RemoveDuplicates(this List<Dictionary<string, object>> source)
		{
			List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> item in source)
			{
				// Keeps the first of each group of equal dictionaries in original order, comparing
				// each item with every one kept so far.
				if (ret.All<Dictionary<string, object>>((Dictionary<string, object> t) => !CompareForEquals(item, t)))
					ret.Add(item);
			}
			return ret;
		}

		public static List<Dictionary<string, object>> RemoveDuplicates(this List<Dictionary<string, object>> dest, List<Dictionary<string, object>> source)
		{
			var orig = dest.RemoveDuplicates();
			List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
			// Deduplicates dest, then drops any entry also found in source; source is only read
			// and is not part of the result.
			foreach (var item in orig)
			{
				if (!source.Any(t => CompareForEquals(item, t)))
				{
					ret.Add(item);
				}
			}
			return ret;
		}

		public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue value)
		{
			if (dic.ContainsKey(key)) return false;
			dic.Add(key, value);
			return true;
		}

		/// <summary>
		/// Adds the value under the key unless the dictionary holds the key already (the TryAdd of
		/// newer frameworks for any IDictionary).
		/// </summary>
		public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue value)
		{
			if (dic.ContainsKey(key)) return false;
			dic.Add(key, value);
			return true;
		}

	}
}
