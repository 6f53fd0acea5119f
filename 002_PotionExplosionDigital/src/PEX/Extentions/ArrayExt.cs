using System;
using System.Collections.Generic;
using System.Text;

namespace PEX.Extentions
{
	public static class ArrayExt
	{
		/// <summary>
		/// A new array with v first, then the elements of a.
		/// </summary>
		public static T[] AddOnTop<T>(this T[] a, T v)
		{
			T[] ret = new T[a.Length + 1];
			ret[0] = v;
			Array.Copy(a, 0, ret, 1, a.Length);
			return ret;
		}

		/// <summary>
		/// A new array with value at index and the following elements shifted up. With grow the
		/// array gets one longer; else it keeps its length and the last element drops out.
		/// onShift gets each shifted element with its new index and gives what to store there.
		/// </summary>
		public static T[] Insert<T>(this T[] a, T value, int index, bool grow = false, Func<int, T, T> onShift = null)
		{
			T[] ret = new T[grow ? a.Length + 1 : a.Length];
			Array.Copy(a, ret, Math.Min(index, a.Length));
			ret[index] = value;
			for (int i = index + 1; i < ret.Length; i++)
				ret[i] = onShift != null ? onShift(i, a[i - 1]) : a[i - 1];
			return ret;
		}

		public static T[] SubArray<T>(this T[] a, int start, int length)
		{
			T[] ret = new T[length];
			Array.Copy(a, start, ret, 0, length);
			return ret;
		}

		public static T[] Duplicate<T>(this T[] a)
		{
			return a == null ? null : (T[])a.Clone();
		}

		public static T[] Append<T>(this T[] a, T v)
		{
			T[] ret = new T[a.Length + 1];
			Array.Copy(a, ret, a.Length);
			ret[a.Length] = v;
			return ret;
		}

		/// <summary>
		/// A new array with the elements of a, then those of b.
		/// </summary>
		public static T[] MergeToNew<T>(this T[] a, T[] b)
		{
			T[] ret = new T[a.Length + b.Length];
			Array.Copy(a, ret, a.Length);
			Array.Copy(b, 0, ret, a.Length, b.Length);
			return ret;
		}

		/// <summary>
		/// Applies f to every element in place, and gives back the same array.
		/// </summary>
		public static T[] ApplyManipulationFunc<T>(this T[] a, Func<T, T> f)
		{
			for (int i = 0; i < a.Length; i++)
				a[i] = f(a[i]);
			return a;
		}

		public static int SumValues(this int[] a)
		{
			int sum = 0;
			foreach (int v in a)
				sum += v;
			return sum;
		}

		/// <summary>
		/// Removes the element at index in place: the following ones move down and fill takes the
		/// last place. Gives back the removed element.
		/// </summary>
		public static T RemoveAndShift<T>(this T[] a, int index, T fill = default(T))
		{
			T removed = a[index];
			Array.Copy(a, index + 1, a, index, a.Length - index - 1);
			a[a.Length - 1] = fill;
			return removed;
		}

		public static T[] CutLast<T>(this T[] a)
		{
			return a.SubArray(0, a.Length - 1);
		}

		public static T Last<T>(this IList<T> a)
		{
			return a[a.Count - 1];
		}

		/// <summary>
		/// The elements from index start on (all but the first by default).
		/// </summary>
		public static T[] Tail<T>(this T[] a, int start = 1)
		{
			return a.SubArray(start, a.Length - start);
		}

		public static string CommaSeparatedPrint<T>(this T[] a)
		{
			return string.Join(",", a);
		}

		public static T GetAndRemoveLast<T>(this List<T> l)
		{
			T last = l[l.Count - 1];
			l.RemoveAt(l.Count - 1);
			return last;
		}

		public static T GetAndRemoveAt<T>(this List<T> l, int index)
		{
			T item = l[index];
			l.RemoveAt(index);
			return item;
		}

		public static int SetBitsCount(this int v)
		{
			int count = 0;
			for (uint u = (uint)v; u != 0; u &= u - 1)
				count++;
			return count;
		}
	}
}
