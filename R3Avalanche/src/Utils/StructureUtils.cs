using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using ISyncEquals = ObjectSynchronization.ISynchronizableValueType;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Static helpers for comparing, diffing, filtering and grouping collections. Most methods
	/// treat a null input collection as empty instead of throwing; the exceptions are noted where
	/// they occur.
	/// </summary>
	public static class StructureUtils
	{
		/// <summary>
		/// Native library that supplies the byte-array comparison; it must be loadable at run time,
		/// or every byte[] comparison in IsArrayEquals fails.
		/// </summary>
		private const string LIBRARY_NAME = "libObnotixCommon.dll";
		/// <summary>
		/// The native export must use cdecl, so this value has to match how the library was built.
		/// </summary>
		private const CallingConvention CALLING_CONVENTION = CallingConvention.Cdecl;

		/// <summary>
		/// Compares two byte arrays in native code
		/// </summary>
		/// <param name="inputSize">length of the byte arrays - must be equal</param>
		/// <param name="array1">a pointer to the first byte array</param>
		/// <param name="array2">a pointer to the second byte array</param>
		/// <returns>1 if both arrays are equal</returns>
		[DllImport(LIBRARY_NAME, CallingConvention = CALLING_CONVENTION)]
		[SuppressUnmanagedCodeSecurity]
		private static extern int obnotix_byteArrayEquals(int inputSize, IntPtr array1, IntPtr array2);

		/// <summary>
		/// performs an action for every element in the enumerable
		/// </summary>
		/// <typeparam name="T">type of the elment</typeparam>
		/// <param name="enumerable">enumerable to perform action over</param>
		/// <param name="action">action to perform</param>
		public static void Foreach<T>(this IEnumerable<T> enumerable, Action<T> action)
		{
			// A null enumerable is a no-op, but a null action throws as soon as there is at least
			// one element.
			if (enumerable != null)
			{
				foreach (T val in enumerable)
				{
					action.Invoke(val);
				}
			}
		}

		/// <summary>
		/// converts every element of an array to another type
		/// </summary>
		/// <typeparam name="TOutput">type to convert t</typeparam>
		/// <param name="enumerable">collection containing elements to convert</param>
		/// <param name="converter">converts element of type T to TOutput</param>
		/// <returns>a list of converted elements</returns>
		public static List<TOutput> ConvertAll<TOutput>(IEnumerable enumerable, Converter<object, TOutput> converter)
		{
			// The enumerable is not checked for null here, so passing null throws, unlike the
			// generic overload.
			List<TOutput> ret = new List<TOutput>();
			foreach (object item in enumerable)
			{
				ret.Add(converter(item));
			}
			return ret;
		}

		/// <summary>
		/// converts every element of an array to another type using a <see cref="Converter"/>
		/// </summary>
		/// <typeparam name="T">type of the elements in the input array</typeparam>
		/// <typeparam name="TOutput">type of the elements in the output array</typeparam>
		/// <param name="enumerable">collection containing elements to convert</param>
		/// <param name="converter">converts element of type T to TOutput</param>
		/// <returns>a list of converted elements</returns>
		public static List<TOutput> ConvertAll<T, TOutput>(this IEnumerable<T> enumerable, Converter<T, TOutput> converter)
		{
			// Conversion errors propagate to the caller by default.
			return ConvertAll(enumerable, converter, false);
		}

		/// <summary>
		/// converts every element of an array to another type using a <see cref="Converter"/>
		/// </summary>
		/// <typeparam name="T">type of the elements in the input array</typeparam>
		/// <typeparam name="TOutput">type of the elements in the output array</typeparam>
		/// <param name="enumerable">collection containing elements to convert</param>
		/// <param name="converter">converts element of type T to TOutput</param>
		/// <param name="skipError">skips elements that produces errors during conversion (cast exception)</param>
		/// <returns>a list of converted elements</returns>
		public static List<TOutput> ConvertAll<T, TOutput>(this IEnumerable<T> enumerable, Converter<T, TOutput> converter, bool skipError)
		{
			List<TOutput> ret = new List<TOutput>();
			if (enumerable != null)
			{
				foreach (T item in enumerable)
				{
					try
					{
						// Only the failing element is dropped, so the result can be shorter than
						// the input and indexes no longer line up.
						ret.Add(converter(item));
					}
					catch (Exception e)
					{
						if (!skipError)
						{
							// Rethrowing the caught variable resets the stack trace to this line.
							throw e;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// calculates what objects need to be added, changed or removed to turn
		/// a specific dictionary into another one.
		/// </summary>
		/// <param name="from">object "root"</param>
		/// <param name="to">objcet to get there from the "root"</param>
		/// <param name="added">dictionary containing what need to be added to transform 'from' into 'to'</param>
		/// <param name="changed">dictionary containing what need to be changed to transform 'from' into 'to'</param>
		/// <param name="removed">dictionary containing what need to be added to transform 'removed' into 'to'</param>
		public static void CalculateDiff<T1,T2>(this IDictionary<T1,T2> from, IDictionary<T1,T2> to, out Dictionary<T1, T2> added, out Dictionary<T1, ChangedValues<T2>> changed, out Dictionary<T1, T2> removed)
		{
			CalculateDiff(from, to, out added, out changed, out removed, null);
		}

		/// <summary>
		/// calculates what objects need to be added, changed or removed to turn
		/// a specific dictionary into another one.
		/// </summary>
		/// <param name="from">object "root"</param>
		/// <param name="to">objcet to get there from the "root"</param>
		/// <param name="added">dictionary containing what need to be added to transform 'from' into 'to'</param>
		/// <param name="changed">dictionary containing what need to be changed to transform 'from' into 'to'</param>
		/// <param name="removed">dictionary containing what need to be added to transform 'removed' into 'to'</param>
		/// <param name="comparer">(optional)comparer to compare values</param>
		public static void CalculateDiff<T1,T2>(this IDictionary<T1,T2> from, IDictionary<T1,T2> to, out Dictionary<T1, T2> added, out Dictionary<T1, ChangedValues<T2>> changed, out Dictionary<T1, T2> removed, EqualityDelegate comparer)
		{
			// Values are compared with Object.Equals unless a comparer is given; keys always use
			// the dictionaries' own key comparers.
			comparer = comparer ?? Object.Equals;
			// A null dictionary counts as empty, so a null 'from' reports every entry of 'to' as
			// added.
			from = from ?? new Dictionary<T1, T2>();
			to = to ?? new Dictionary<T1, T2>();

			added = new Dictionary<T1, T2>();
			changed = new Dictionary<T1, ChangedValues<T2>>();
			removed = new Dictionary<T1, T2>();

			// First pass over 'to' finds added and changed keys; the second pass over 'from' finds
			// removed keys. A key that is in both and equal appears in none of the outputs.
			foreach (KeyValuePair<T1, T2> toKeyValue in to)
			{
				if (from.ContainsKey(toKeyValue.Key))
				{
					if (!comparer(toKeyValue.Value, from[toKeyValue.Key]))
					{
						// ChangedValues holds the old value from 'from' and the new value from
						// 'to'.
						changed[toKeyValue.Key] = new ChangedValues<T2>(from[toKeyValue.Key], toKeyValue.Value);
					}
				}
				else
				{
					added[toKeyValue.Key] = toKeyValue.Value;
				}
			}
			foreach (KeyValuePair<T1,T2> keyValue in from)
			{
				if (!to.ContainsKey(keyValue.Key))
				{
					removed[keyValue.Key] = from[keyValue.Key];
				}
			}
		}

		/// <summary>
		/// calculates what objects need to be added or removed to turn
		/// a specific set into another one.
		/// </summary>
		/// <param name="from">object "root"</param>
		/// <param name="to">objcet to get there from the "root"</param>
		/// <param name="added">set of the elements of 'to' that are missing in 'from'</param>
		/// <param name="removed">set of the elements of 'from' that are missing in 'to'</param>
		public static void CalculateDiff<T>(Types.Set<T> from, Types.Set<T> to, out Types.Set<T> added, out Types.Set<T> removed)
		{
			// Neither set argument is null-checked.
			added = new Types.Set<T>();
			removed = new Types.Set<T>();

			foreach (T val in from)
			{
				if (!to.Contains(val))
				{
					removed.Add(val);
				}
			}

			foreach (T val in to)
			{
				if (!from.Contains(val))
				{
					added.Add(val);
				}
			}
		}

		/// <summary>
		/// calculates what objects need to be added, changed or removed to turn
		/// a specific list into another one.
		/// </summary>
		/// <param name="from">object "root"</param>
		/// <param name="to">objcet to get there from the "root"</param>
		/// <param name="added">dictionary containing what need to be added to transform 'from' into 'to'</param>
		/// <param name="changed">dictionary containing what need to be changed to transform 'from' into 'to'</param>
		/// <param name="removed">dictionary containing what need to be added to transform 'removed' into 'to'</param>
		public static void CalculateDiff<T>(IList<T> from, IList<T> to, out Dictionary<int, T> added, out Dictionary<int, ChangedValues<T>> changed, out Dictionary<int, T> removed)
		{
			CalculateDiff(from, to, out added, out changed, out removed, null);
		}


		/// <summary>
		/// calculates what objects need to be added, changed or removed to turn
		/// a specific list into another one.
		/// </summary>
		/// <param name="from">object "root"</param>
		/// <param name="to">objcet to get there from the "root"</param>
		/// <param name="added">dictionary containing what need to be added to transform 'from' into 'to'</param>
		/// <param name="changed">dictionary containing what need to be changed to transform 'from' into 'to'</param>
		/// <param name="removed">dictionary containing what need to be added to transform 'removed' into 'to'</param>
		/// <param name="comparer">(optional)comparer to compare values</param>
		public static void CalculateDiff<T>(IList<T> from, IList<T> to, out Dictionary<int, T> added, out Dictionary<int, ChangedValues<T>> changed, out Dictionary<int, T> removed, EqualityDelegate comparer)
		{
			// Lists are diffed by position, not by content. For example, from [a,b,c] to [x,a,b,c]
			// gives changed {0,1,2} and added {3:c}, not one insertion at index 0.
			from = from ?? new List<T>();
			to = to ?? new List<T>();

			Dictionary<int, T> from_dict = new Dictionary<int, T>();
			Dictionary<int, T> to_dict = new Dictionary<int, T>();

			// The same counter is shared by both lambdas, so it must be reset before the second
			// list is indexed.
			int i = 0;
			Foreach(from, element =>
				{
					from_dict[i++] = element;
				});

			i = 0;
			Foreach(to, element =>
				{
					to_dict[i++] = element;
				});

			CalculateDiff(from_dict, to_dict, out added, out changed, out removed, comparer);
		}

		/// <summary>
		/// An equality comparing method for dictionaries
		/// </summary>
		/// <typeparam name="ElementKey">dictionary key type</typeparam>
		/// <typeparam name="ElementValue">dictionary value type</typeparam>
		/// <param name="dict1"></param>
		/// <param name="dict2"></param>
		/// <returns></returns>
		public static bool IsDictionaryEquals<ElementKey, ElementValue>(IDictionary<ElementKey, ElementValue> dict1, IDictionary<ElementKey, ElementValue> dict2)
		{
			return IsDictionaryEquals(dict1, dict2, null);
		}

		/// <summary>
		/// An equality comparing method for dictionaries
		/// </summary>
		/// <typeparam name="ElementKey">dictionary key type</typeparam>
		/// <typeparam name="ElementValue">dictionary value type</typeparam>
		/// <param name="dict1"></param>
		/// <param name="dict2"></param>
		/// <param name="comparer">method to compre elements, default is object.Equals</param>
		/// <returns></returns>
		public static bool IsDictionaryEquals<ElementKey, ElementValue>(IDictionary<ElementKey, ElementValue> dict1, IDictionary<ElementKey, ElementValue> dict2, EqualityDelegate comparer)
		{
			// A reference-equal pair, including two nulls, is equal without comparing any
			// elements.
			if (dict1 == dict2) return true;
			if (dict1 == null || dict2 == null) return false;
			// With equal counts, finding every key of dict1 in dict2 means both have the same key
			// set.
			if (dict1.Count != dict2.Count) return false;
			
			foreach (KeyValuePair<ElementKey, ElementValue> keyValue in dict1)
			{
				if (!dict2.ContainsKey(keyValue.Key)) return false;

				comparer = comparer ?? Object.Equals;
				ElementValue e1 = keyValue.Value;
				ElementValue e2 = dict2[keyValue.Key];
				// Array values are compared element by element. An array in dict1 against a
				// non-array in dict2 gives arr2 null, so the result is false.
				if (e1 is Array)
				{
					Array arr1 = e1 as Array;
					Array arr2 = e2 as Array;
					if (IsArrayEquals(arr1, arr2, comparer))
					{
						continue;
					}
					return false;
				}
				if (!comparer(e1, e2))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// optimized method to compare byte arrays
		/// </summary>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <returns></returns>
		private static bool obnotix_byteArrayEquals(byte[] array1, byte[] array2)
		{
			// Arrays of different lengths never reach native code. Both arrays are copied into
			// unmanaged buffers, so each call allocates twice their size.
			if (array1.Length != array2.Length)
				return false;
			int length = array1.Length;
			IntPtr p1 = IntPtr.Zero, p2 = IntPtr.Zero;
			try
			{
				p1 = Marshal.AllocHGlobal(length);
				p2 = Marshal.AllocHGlobal(length);

				Marshal.Copy(array1, 0, p1, length);
				Marshal.Copy(array2, 0, p2, length);

				// Only a native return of exactly 1 counts as equal.
				return obnotix_byteArrayEquals(length, p1, p2) == 1;
			}
			finally
			{
				// The finally block frees whichever buffers were allocated, even if the second
				// allocation or a copy throws.
				if (p1 != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(p1);
				}
				if (p2 != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(p2);
				}
			}
		}

		/// <summary>
		/// An equality comparing method for arrays
		/// </summary>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <returns></returns>
		public static bool IsArrayEquals(this Array array1, Array array2)
		{
			return IsArrayEquals(array1, array2, null);
		}

		/// <summary>
		/// An equality comparing method for arrays
		/// </summary>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <param name="comparer">method to compre elements, default is object.Equals</param>
		/// <returns></returns>
		public static bool IsArrayEquals(Array array1, Array array2, EqualityDelegate comparer)
		{
			if (array1 == null || array2 == null)
			{
				if (array1 == null && array2 == null)
				{
					return true;
				}
				return false;
			}

			// Byte arrays always take the native path, and the supplied comparer is ignored for
			// them.
			if (array1 is byte[] && array2 is byte[])
			{
				return obnotix_byteArrayEquals(array1 as byte[], array2 as byte[]);
			}

			if (array1.Length != array2.Length) return false;

			comparer = comparer ?? Object.Equals;
			// GetValue(int) only works on one-dimensional arrays; multidimensional arrays throw
			// here.
			for (int i = 0; i < array1.Length; ++i)
			{
				object e1 = array1.GetValue(i);
				object e2 = array2.GetValue(i);
				if (!comparer(e1, e2))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// An equality comparing method for enumerable
		/// </summary>
		/// <typeparam name="ElementType"></typeparam>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <returns></returns>
		public static bool IsEnumerableEquals<ElementType>(IEnumerable<ElementType> array1, IEnumerable<ElementType> array2)
		{
			return IsEnumerableEquals(array1, array2, null);
		}

		/// <summary>
		/// An equality comparing method for enumerable
		/// </summary>
		/// <typeparam name="ElementType"></typeparam>
		/// <param name="array1"></param>
		/// <param name="array2"></param>
		/// <param name="comparer">method to compre elements, default is object.Equals</param>
		/// <returns></returns>
		public static bool IsEnumerableEquals<ElementType>(IEnumerable<ElementType> array1, IEnumerable<ElementType> array2, EqualityDelegate comparer)
		{
			if (array1 == null && array2 == null) return true;
			if (array1 == null) return false;
			if (array2 == null) return false;
			// Count() and ElementAt() can re-enumerate the sequence, so this costs O(n²) for
			// non-list sequences, and sequences that can be enumerated only once may fail.
			if ((array1.Count() != array2.Count())) return false;
			
			comparer = comparer ?? Object.Equals;

			for (int i = 0; i < array1.Count(); ++i)
			{
				ElementType e1 = array1.ElementAt(i);
				ElementType e2 = array2.ElementAt(i);
				if (!comparer(e1, e2))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns a list filtered by a specific function
		/// </summary>
		/// <param name="enumerable">list to filter</param>
		/// <param name="passableCategory">returns true if object is to be included in filtered list</param>
		/// <returns>new list filtered</returns>
		public static IList Filter(this IEnumerable enumerable, Func<object, bool> passableCategory)
		{
			List<object> ret = new List<object>();
			if (enumerable != null)
			{
				foreach (object obj in enumerable)
				{
					if (passableCategory(obj))
					{
						ret.Add(obj);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns a list filtered by a specific function
		/// </summary>
		/// <typeparam name="T">stream type</typeparam>
		/// <param name="enumerable">list to filter</param>
		/// <param name="passableCategory">returns true if object is to be included in filtered list</param>
		/// <returns>new list filtered</returns>
		public static List<T> Filter<T>(this IEnumerable<T> enumerable, Func<T, bool> passableCategory)
		{
			List<T> ret = new List<T>();
			if (enumerable != null)
			{
				foreach (T obj in enumerable)
				{
					if (passableCategory(obj))
					{
						ret.Add(obj);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// returns the first object in an enumeration that respects a condition
		/// </summary>
		/// <typeparam name="T">type of the enumeration</typeparam>
		/// <param name="enumerable">enumeration to consider</param>
		/// <param name="passableCategory">condition method</param>
		/// <returns></returns>
		/// <summary>
		/// Makes the target list hold the source's items in the source's order, replacing only the
		/// entries that differ, so a bound list is not cleared and refilled.
		/// </summary>
		public static void SyncList<TTarget, TSource>(this IList<TTarget> target, IList<TSource> source) where TSource : TTarget
		{
			for (int i = 0; i < source.Count; i++)
			{
				if (i >= target.Count)
					target.Add(source[i]);
				else if (!Equals(target[i], source[i]))
					target[i] = source[i];
			}
			while (target.Count > source.Count)
				target.RemoveAt(target.Count - 1);
		}

		public static T FindFirst<T>(this IEnumerable<T> enumerable, Func<T, bool> passableCategory)
		{
			int index;
			return FindFirst(enumerable, passableCategory, out index);
		}

		/// <summary>
		/// returns the first object in an enumeration that respects a condition
		/// </summary>
		/// <typeparam name="T">type of the enumeration</typeparam>
		/// <param name="enumerable">enumeration to consider</param>
		/// <param name="passableCategory">condition method</param>
		/// <param name="foundIndex">sets the index of the first object that fullfills the condition, set to -1 if no object was found</param>
		/// <returns></returns>
		public static T FindFirst<T>(this IEnumerable<T> enumerable, Func<T, bool> passableCategory, out int foundIndex)
		{
			foundIndex = -1;
			int i = 0;
			// A null enumerable throws here. When nothing matches, the result is default(T) and
			// foundIndex is -1, so a match that equals default(T) can only be told apart through
			// the index.
			foreach (T obj in enumerable)
			{
				if (passableCategory(obj))
				{
					foundIndex = i;
					return obj;
				}
				++i;
			}

			return default(T);
		}

		/// <summary>
		/// converts an enumerable into a dictionary given two selector methods
		/// </summary>
		/// <typeparam name="T">type of elements in the enumerable</typeparam>
		/// <typeparam name="TKey">key type for the created dictionary</typeparam>
		/// <typeparam name="TValue">value type for the created dictionary</typeparam>
		/// <param name="enumerable">enumerable to convert</param>
		/// <param name="keyFunc">selector function to produce the keys for the dictionary</param>
		/// <param name="valueFunc">selector function to produce the value for the key for the dictionary</param>
		/// <returns></returns>
		public static Dictionary<TKey, TValue> ConvertToDictionary<T, TKey, TValue>(this IEnumerable<T> enumerable, Func<T, TKey> keyFunc, Func<T, TValue> valueFunc)
		{
			return ConvertToDictionary(enumerable, keyFunc, valueFunc, false);
		}
		
		/// <summary>
		/// converts an enumerable into a dictionary given two selector methods
		/// </summary>
		/// <typeparam name="T">type of elements in the enumerable</typeparam>
		/// <typeparam name="TKey">key type for the created dictionary</typeparam>
		/// <typeparam name="TValue">value type for the created dictionary</typeparam>
		/// <param name="enumerable">enumerable to convert</param>
		/// <param name="keyFunc">selector function to produce the keys for the dictionary</param>
		/// <param name="valueFunc">selector function to produce the value for the key for the dictionary</param>
		/// <param name="ignoreFailedConversion">sets wheter to ignore selector that generate exceptions</param>
		/// <returns></returns>
		public static Dictionary<TKey, TValue> ConvertToDictionary<T, TKey, TValue>(this IEnumerable<T> enumerable, Func<T, TKey> keyFunc, Func<T, TValue> valueFunc, bool ignoreFailedConversion)
		{
			Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>();
			if (enumerable != null)
			{
				foreach (T item in enumerable)
				{
					try
					{
						// Duplicate keys overwrite silently, so the last item with a given key
						// wins.
						ret[keyFunc(item)] = valueFunc(item);
					}
					catch (Exception e)
					{
						if (!ignoreFailedConversion)
						{
							throw e;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// calculates a hash code for a specific dictionary
		/// </summary>
		/// <typeparam name="TKey"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="dict"></param>
		/// <returns></returns>
		public static int GetDictionaryHashCode<TKey, TValue>(Dictionary<TKey, TValue> dict)
		{
			// Summing the hashes makes the result independent of enumeration order, and unchecked
			// addition is allowed to overflow. A null value throws a NullReferenceException.
			int hashCode = 0;
			foreach (KeyValuePair<TKey, TValue> entry in dict)
			{
				hashCode += entry.Key.GetHashCode();
				hashCode += entry.Value.GetHashCode();
			}
			return hashCode;
		}

		/// <summary>
		/// produces a new dictionary with the content of a dictionary in "source",
		/// with entries overidden with a new dictionary named "addition" 
		/// </summary>
		/// <typeparam name="TKey"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="source"></param>
		/// <param name="addition"></param>
		/// <returns></returns>
		public static Dictionary<TKey, TValue> DictionaryOverride<TKey, TValue>(this IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> addition)
		{
			return DictionaryOverride(source, addition, null);
		}

		/// <summary>
		/// produces a new dictionary with the content of a dictionary in "source",
		/// with entries overidden with a new dictionary named "addition", resolving
		/// conflicts with the conflictResolver
		/// </summary>
		/// <typeparam name="TKey"></typeparam>
		/// <typeparam name="TValue"></typeparam>
		/// <param name="source"></param>
		/// <param name="addition"></param>
		/// <param name="conflictResolver">a function delegate to resolve conflicts</param>
		/// <returns></returns>
		public static Dictionary<TKey, TValue> DictionaryOverride<TKey, TValue>(this IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> addition, Func<TValue, TValue, TValue> conflictResolver)
		{
			// The result is a copy, so neither input is modified. A null source or addition
			// throws.
			Dictionary<TKey, TValue> ret = new Dictionary<TKey, TValue>(source);
			foreach (KeyValuePair<TKey, TValue> additionalValue in addition)
			{
				// Without a resolver, 'addition' always wins; with one, the resolver gets the
				// source value first and the addition value second.
				if (conflictResolver != null && ret.ContainsKey(additionalValue.Key))
				{
					TValue left = ret[additionalValue.Key];
					TValue right = addition[additionalValue.Key];
					ret[additionalValue.Key] = conflictResolver.Invoke(left, right);
				}
				else
				{
					ret[additionalValue.Key] = additionalValue.Value;
				}
			}

			return ret;
		}

		/// <summary>
		/// performs a smart or safe compare on two objects. This method overcomes
		/// the disability of equality comparing IEnumerables and utilize specific
		/// compare methods if both objects implement ISyncEquals.
		/// 
		/// In addition, this method perform a type check before checking equality.
		/// </summary>
		/// <param name="left">first object to check</param>
		/// <param name="right">second object to check</param>
		/// <returns></returns>
		public static bool SmartEquals(object left, object right)
		{
			// Reference equality comes first, so identical objects and two nulls are equal without
			// any further checks.
			if (left == right) return true;
			if (left == null || right == null) return false;
			ISyncEquals leftAsSafeCompare = left as ISyncEquals;
			ISyncEquals rightAsSafeCompare = right as ISyncEquals;
			if (leftAsSafeCompare != null && rightAsSafeCompare != null)
			{
				// When both sides implement ISyncEquals, that comparison decides the result even
				// if the runtime types differ.
				return leftAsSafeCompare.SyncEquals(rightAsSafeCompare);
			}
			Type leftType = left.GetType();
			Type rightType = right.GetType();
			if (leftType != rightType)
			{
				return false;
			}
			if (left is ValueType)
			{
				return left.Equals(right);
			}
			// Types that declare their own Equals are trusted with it; only the remaining
			// reference types fall through to enumeration.
			if (IsCustomEqualsDefined(leftType))
			{
				return left.Equals(right);
			}

			if (left is IEnumerable)
			{
				// Despite its name, leftEnumerator walks 'right'. Elements are compared pairwise
				// and recursively, and a length mismatch on either side returns false.
				IEnumerator leftEnumerator = (right as IEnumerable).GetEnumerator();
				// Some enumerators throw NotSupportedException from Reset, including
				// iterator-block enumerators; a new one already stands before its first element.
				try
				{
					leftEnumerator.Reset();
				}
				catch (NotSupportedException)
				{
				}

				foreach (object item in left as IEnumerable)
				{
					if (!leftEnumerator.MoveNext()) return false;

					if (!SmartEquals(item, leftEnumerator.Current))
					{
						return false;
					}
				}

				if (leftEnumerator.MoveNext()) return false;
			}
			else
			{
				// A reference type that is not enumerable and has no custom Equals never equals a
				// different instance.
				return false;
			}

			return true;
		}

		private static Dictionary<Type, bool> customEqualsDefinitionCache = new Dictionary<Type, bool>();

		/// <summary>
		/// checks whether the "Equals" method for a given type is overriden
		/// </summary>
		/// <param name="type">type to inspect</param>
		/// <returns></returns>
		public static bool IsCustomEqualsDefined(Type type)
		{
			// The lock is released during the reflection scan, so two threads may compute the same
			// entry; both write the same value, so this is harmless.
			lock (customEqualsDefinitionCache)
			{
				if (customEqualsDefinitionCache.ContainsKey(type))
				{
					return customEqualsDefinitionCache[type];
				}
			}

			// GetMethods returns public methods only, including inherited ones. Any public method
			// named Equals not declared on Object counts, so an overload such as Equals(T) counts
			// too.
			var methods = type.GetMethods();
			foreach (var x in methods)
			{
				if (x.DeclaringType != typeof(Object) && x.Name == "Equals")
				{
					lock (customEqualsDefinitionCache)
					{
						customEqualsDefinitionCache[type] = true;
					}
					return true;
				}
			}

			lock (customEqualsDefinitionCache)
			{
				customEqualsDefinitionCache[type] = false;
			}
			return false;
		}

		/// <summary>
		/// returns a list containing all enum values of a given enum type
		/// </summary>
		/// <typeparam name="T">enum type</typeparam>
		/// <returns></returns>
		public static List<T> GetAllEnumValues<T>()
		{
			// Values are returned in the order Enum.GetValues gives, and T must be an enum type or
			// GetValues throws.
			return ConvertAll<T>(Enum.GetValues(typeof(T)), delegate(object val)
			{
				return (T)val;
			});
		}

		/// <summary>
		/// group elements from an enumeration into a dictionary, given a "classifier"
		/// that produce the group key for each elements.
		/// </summary>
		/// <typeparam name="TClass">type of the elements from the input enumeration</typeparam>
		/// <typeparam name="TGroupKey">type of the key used for group separation</typeparam>
		/// <param name="values">enumeration to process</param>
		/// <param name="keyProducer">classifier selector method</param>
		/// <returns></returns>
		public static Dictionary<TGroupKey, List<TClass>> GroupBy<TClass, TGroupKey>(IEnumerable<TClass> values, Func<TClass, TGroupKey> keyProducer)
		{
			Dictionary<TGroupKey, List<TClass>> ret = new Dictionary<TGroupKey, List<TClass>>();
			if (values != null)
			{
				foreach (TClass value in values)
				{
					TGroupKey key = keyProducer(value);
					if (!ret.ContainsKey(key))
					{
						ret[key] = new List<TClass>();
					}
					ret[key].Add(value);
				}
			}
			return ret;
		}

		/// <summary>
		/// utility method to "group by" values in an enumerable
		/// </summary>
		/// <typeparam name="TCategory">the value of "category" declare"</typeparam>
		/// <typeparam name="TObject"></typeparam>
		/// <param name="objectList">enumerable to split</param>
		/// <param name="categoryFunc">method to get the category for each object</param>
		/// <returns>an object mapping of category -> objects belonging to this category</returns>
		public static Dictionary<TCategory, List<TObject>> Categorize<TCategory, TObject>(IEnumerable<TObject> objectList, Func<TObject, TCategory> categoryFunc)
		{
			Dictionary<TCategory, List<TObject>> ret = new Dictionary<TCategory, List<TObject>>();
			// A null objectList throws here, unlike GroupBy, which returns an empty dictionary. A
			// null category also throws, because Dictionary rejects null keys.
			foreach (TObject obj in objectList)
			{
				TCategory category = categoryFunc(obj);
				if (!ret.ContainsKey(category))
				{
					ret[category] = new List<TObject>();
				}
				ret[category].Add(obj);

			}

			return ret;
		}
	}
}
