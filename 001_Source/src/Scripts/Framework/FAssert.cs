using UnityEngine;

// ---------------------------------------------------
// checks that only warn: the game goes on
public static class FAssert
{
	// ---------------------------------------------------
	public static void Warn( string message )
	{
		Debug.LogWarning( "[ASSERT] " + message );
	}
}
