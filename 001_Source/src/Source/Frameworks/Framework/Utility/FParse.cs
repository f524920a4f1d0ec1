/*
 * Parses strings into numbers, bools and Unity vectors without throwing, giving a fallback value
 * instead. Each value-returning method calls its Try counterpart and ignores the success flag.
 * Every Try method writes defaultVal into the out value when parsing fails. Numeric parsing uses
 * the invariant culture, so '.' is the decimal point and ',' a thousands separator whatever the
 * device locale. The vector parsers split on spaces and commas and parse each piece as TryFloat
 * does. ParseVector tries a three-component read before a two-component one.
 */
using UnityEngine;
using System.Globalization;

// ---------------------------------------------------
// Some parsing methods that are more robust than C#
// default object parsing functions
public static class FParse
{
	//---------------------------------------------------
	public static float Float( string str, float defaultVal = 0f )
	{
		float val;
		// The bool result is ignored here, because on failure TryFloat has already put defaultVal
		// into val.
		TryFloat( str, out val, defaultVal );
		return val;
	}

	//---------------------------------------------------
	public static double Double( string str, double defaultVal = 0f )
	{
		double val;
		TryDouble( str, out val, defaultVal );
		return val;
	}

	// ---------------------------------------------------
	public static int Int( string str, int defaultVal = 0 )
	{
		int val;
		TryInt( str, out val, defaultVal );
		return val;
	}

	// ---------------------------------------------------
	public static long Long( string str, long defaultVal = 0 )
	{
		long val;
		TryLong( str, out val, defaultVal );
		return val;
	}

	// ---------------------------------------------------
	public static bool Bool( string str, bool defaultVal = false )
	{
		bool val;
		TryBool( str, out val, defaultVal );
		return val;
	}

	// ---------------------------------------------------
	public static bool TryFloat( string str, out float val, float defaultVal = 0f )
	{
		// Accepts surrounding whitespace, a sign, a decimal point, thousands groups and an
		// exponent, so ' -1,234.5e2 ' parses to -123450.
		if ( float.TryParse( str,
							 NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
							 NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
							 NumberStyles.AllowThousands | NumberStyles.AllowExponent,
							 CultureInfo.InvariantCulture,
							 out val ) )
			return true;
		val = defaultVal;
		return false;
	}

	// ---------------------------------------------------
	public static bool TryDouble( string str, out double val, double defaultVal = 0f )
	{
		if ( double.TryParse( str,
							  NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
							  NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
							  NumberStyles.AllowThousands | NumberStyles.AllowExponent,
							  CultureInfo.InvariantCulture,
							  out val ) )
			return true;
		val = defaultVal;
		return false;
	}

	// ---------------------------------------------------
	public static bool TryInt( string str, out int val, int defaultVal = 0 )
	{
		// AllowDecimalPoint is not among these flags, so '1.5' fails and the result is defaultVal.
		if ( int.TryParse( str,
						   NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
						   NumberStyles.AllowLeadingSign |
						   NumberStyles.AllowThousands | NumberStyles.AllowExponent,
						   CultureInfo.InvariantCulture,
						   out val ) )
			return true;
		val = defaultVal;
		return false;
	}

	// ---------------------------------------------------
	public static bool TryLong( string str, out long val, long defaultVal = 0 )
	{
		if ( long.TryParse( str,
							NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
							NumberStyles.AllowLeadingSign |
							NumberStyles.AllowThousands | NumberStyles.AllowExponent,
							CultureInfo.InvariantCulture,
							out val ) )
			return true;
		val = defaultVal;
		return false;
	}

	// ---------------------------------------------------
	public static bool TryBool( string str, out bool val, bool defaultVal = false )
	{
		// bool.TryParse accepts 'true' or 'false' in any letter case, and any other text goes on
		// to the numeric check.
		if ( bool.TryParse( str, out val ) )
			return true;

		int intVal;
		// Only the integers 0 and 1 map to false and true. '2' parses as an int but still ends at
		// defaultVal.
		if ( int.TryParse( str, out intVal ) )
		{
			if ( intVal == 0 )
			{
				val = false;
				return true;
			}
			if ( intVal == 1 )
			{
				val = true;
				return true;
			}
		}

		val = defaultVal;
		return false;
	}

	//---------------------------------------------------
	public static bool TryVector2( string str, out Vector2 val, Vector2 defaultVal )
	{
		val = defaultVal;
		char[] delimitors = new char[] { ' ', ',' };
		// Empty pieces are dropped, so '1, 2' and '1,,2' both give two components. Any count other
		// than two fails, with val left at defaultVal.
		string[] components = str.Split( delimitors, System.StringSplitOptions.RemoveEmptyEntries );
		if ( components == null || components.Length != 2 )
		{
			return false;
		}

		for ( int i = 0; i < components.Length; i++ )
		{
			float f = 0f;
			// These are the same style flags as TryFloat. Because ',' already split the string, a
			// component can't hold thousands separators.
			if ( !float.TryParse( components[i],
								  NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
								  NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
								  NumberStyles.AllowThousands | NumberStyles.AllowExponent,
								  CultureInfo.InvariantCulture,
								  out f ) )
			{
				return false;
			}

			// Vector2's indexer maps 0 to x and 1 to y.
			val[i] = f;
		}

		return true;
	}

	//---------------------------------------------------
	public static bool TryVector3( string str, out Vector3 val, Vector3 defaultVal )
	{
		val = defaultVal;
		char[] delimitors = new char[] { ' ', ',' };
		// This works the same way as TryVector2 but needs exactly three components, such as '1 2
		// 3' or '1,2,3'.
		string[] components = str.Split( delimitors, System.StringSplitOptions.RemoveEmptyEntries );
		if ( components == null || components.Length != 3 )
		{
			return false;
		}

		for ( int i = 0; i < components.Length; i++ )
		{
			float f = 0f;
			if ( !float.TryParse( components[i],
								  NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
								  NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
								  NumberStyles.AllowThousands | NumberStyles.AllowExponent,
								  CultureInfo.InvariantCulture,
								  out f ) )
			{
				return false;
			}

			val[i] = f;
		}

		return true;
	}

	//---------------------------------------------------
	public static Vector3 ParseVector( string s )
	{
		if ( !s.Valid() )
			return Vector3.zero;

		Vector2 vec2 = Vector2.zero;
		Vector3 vec3 = Vector3.zero;
		// The three-component form is tried first. A two-component string such as '4 5' is placed
		// on the ground plane as (4, 0, 5), and anything else returns zero.
		if ( TryVector3( s, out vec3, Vector3.zero ) )
			return vec3;
		else if ( TryVector2( s, out vec2, Vector2.zero ) )
			return new Vector3( vec2.x, 0, vec2.y );
		return Vector3.zero;
	}
}
