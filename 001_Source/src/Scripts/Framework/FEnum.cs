/*
 * Reports an enum type's count of names and, for int-backed enums, its highest value via
 * reflection.
 */
using System;

public static class FEnum<T>
{
	public static int Length
	{
		get {
			return Enum.GetNames(typeof(T)).Length;
		}
	}
	
	public static int HighestValue
	{
		get {
			int result = int.MinValue;
			Array array = Enum.GetValues(typeof(T));
			foreach (int item in array)
			{
				if (item > result)
					result = item;
			}
			return result;
		}
	}
}
