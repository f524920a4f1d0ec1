// Stand-in for the PreviewLabs.PlayerPrefs plug-in: string keys kept in a Key=Value file under persistentDataPath.
using System.Collections.Generic;
using System.IO;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> mValues;

		static string FilePath { get { return Path.Combine( UnityEngine.Application.persistentDataPath, "PlayerPrefs.txt" ); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if ( mValues == null )
				{
					mValues = new Dictionary<string, string>();
					if ( File.Exists( FilePath ) )
					{
						foreach ( string line in File.ReadAllLines( FilePath ) )
						{
							int split = line.IndexOf( '=' );
							if ( split > 0 )
								mValues[line.Substring( 0, split )] = line.Substring( split + 1 );
						}
					}
				}
				return mValues;
			}
		}

		/// <summary>
		/// Every SetString and DeleteAll rewrites the whole file at once; the PreviewLabs plug-in
		/// saves only when its public Flush is called, and Flush is private here.
		/// </summary>
		public static void SetString( string key, string value )
		{
			Values[key] = value;
			Flush();
		}

		public static string GetString( string key, string defaultValue )
		{
			string value;
			return Values.TryGetValue( key, out value ) ? value : defaultValue;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Flush();
		}

		static void Flush()
		{
			List<string> lines = new List<string>();
			foreach ( KeyValuePair<string, string> pair in Values )
				lines.Add( pair.Key + "=" + pair.Value );
			File.WriteAllLines( FilePath, lines );
		}
	}
}
