/*
 * Provides in-place insertion sorts for any IList, ascending or descending, ordered by the
 * element's own CompareTo or by a supplied Comparison. Each pass takes element i, shifts
 * out-of-order predecessors right by one and drops it into the gap. Lists of zero or one element
 * are left untouched.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Utils
{
	public static class SortFunction
	{
		/// <summary>
		/// 比较节点
		/// </summary>
		/// 
		/// 原始 (3,1,2)
		/// 首 -> (3,3,2)
		///       (1,3,2) 0
		/// 次 -> (1,2,2)
		///       (1,2,3) 1
		/// 末 -> (1,2,2)
		///       (1,2,3) false
		/// 得(1,2,3) 结果
		public static void InsertionSortAscending<T>(this IList<T> arr)
			where T : IComparable<T>
		{
			for (int i = 1; i < arr.Count; i++)
			{
				T temp = arr[i];
				int j = i;
				// The strict comparison stops at equal elements, so equal items keep their order.
				while (j > 0 && temp.CompareTo(arr[j - 1]) < 0)
				{
					arr[j] = arr[j - 1];
					j--;
				}
				arr[j] = temp;
			}
		}

		/// <summary>
		/// 比较节点升序排列
		/// </summary>
		public static void InsertionSortAscending<T>(this IList<T> arr, Comparison<T> comparison)
		{
			for (int i = 1; i < arr.Count; i++)
			{
				T temp = arr[i];
				int j = i;
				while (j > 0 && comparison(temp, arr[j - 1]) < 0)
				{
					arr[j] = arr[j - 1];
					j--;
				}
				arr[j] = temp;
			}
		}

		public static void InsertionSortDescending<T>(this IList<T> arr)
			where T : IComparable<T>
		{
			for (int i = 1; i < arr.Count; i++)
			{
				T temp = arr[i];
				int j = i;
				// Same shifting with the test reversed; equal elements again keep their order.
				while (j > 0 && temp.CompareTo(arr[j - 1]) > 0)
				{
					arr[j] = arr[j - 1];
					--j;
				}
				arr[j] = temp;
			}
		}


		public static void InsertionSortDescending<T>(this IList<T> arr, Comparison<T> comparison)
		{
			for (int i = 1; i < arr.Count; i++)
			{
				T temp = arr[i];
				int j = i;
				while (j > 0 && comparison(temp, arr[j - 1]) > 0)
				{
					arr[j] = arr[j - 1];
					--j;
				}
				arr[j] = temp;
			}
		}
	}
}
