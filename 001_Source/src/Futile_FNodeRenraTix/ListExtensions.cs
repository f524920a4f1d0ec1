using System;
using System.Collections.Generic;

public static class ListExtensions
{
	// ---------------------------------------------------
	// stable, in place; quick on lists that are nearly sorted already (child nodes sorted by z every frame)
	public static void InsertionSort<T>( this IList<T> list, Comparison<T> comparison )
	{
		for ( int i = 1, count = list.Count; i < count; i++ )
		{
			T item = list[i];
			int j = i - 1;
			while ( j >= 0 && comparison( list[j], item ) > 0 )
			{
				list[j + 1] = list[j];
				j--;
			}
			list[j + 1] = item;
		}
	}
}
