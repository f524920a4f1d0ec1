/*
 * Init shifts the older log copies back by one and truncates the current file. Write appends
 * timestamped lines to it. Both hold mLock, so calls from several threads do not interleave their
 * file operations.
 */
using System;
using System.IO;
using UnityEngine;

// ---------------------------------------------------
// the game's log file under Application.persistentDataPath; Init keeps the logs of earlier runs as name.1.txt, name.2.txt ...
public static class FLog
{
	// ---------------------------------------------------
	static object mLock = new object();
	/// <summary>
	/// Null until Init; until then Info only reaches Debug.Log.
	/// </summary>
	static string mFilePath;

	// ---------------------------------------------------
	public static string FilePath { get { return mFilePath; } }

	// ---------------------------------------------------
	public static void Init( string filename, int keptLogCount )
	{
		lock ( mLock )
		{
			string dir = Application.persistentDataPath;
			Directory.CreateDirectory( dir );
			string path = Path.Combine( dir, filename );
			string baseName = Path.GetFileNameWithoutExtension( filename );
			string ext = Path.GetExtension( filename );

			// With keptLogCount 3, it copies name.2 to name.3, then name.1 to name.2, then the
			// current log to name.1. Going from the highest number down copies each file before it
			// is overwritten. A count of 0 keeps no earlier runs.
			for ( int i = keptLogCount; i >= 1; i-- )
			{
				string older = Path.Combine( dir, baseName + "." + i + ext );
				string newer = ( i == 1 ) ? path : Path.Combine( dir, baseName + "." + ( i - 1 ) + ext );
				if ( File.Exists( newer ) )
					File.Copy( newer, older, true );
			}

			mFilePath = path;
			// WriteAllText replaces the previous contents, which are already copied to name.1 when
			// keptLogCount is at least 1.
			File.WriteAllText( mFilePath, "Log started " + DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" ) + Environment.NewLine );
		}
	}

	// ---------------------------------------------------
	public static void Info( string message )
	{
		Write( "INFO", message );
		Debug.Log( message );
	}

	// ---------------------------------------------------
	static void Write( string level, string message )
	{
		lock ( mLock )
		{
			if ( mFilePath == null )
				return;
			try
			{
				// An IOException is swallowed, so a failed write is lost rather than thrown to the
				// caller.
				File.AppendAllText( mFilePath, DateTime.Now.ToString( "HH:mm:ss.fff" ) + " [" + level + "] " + message + Environment.NewLine );
			}
			catch ( IOException )
			{
			}
		}
	}
}
