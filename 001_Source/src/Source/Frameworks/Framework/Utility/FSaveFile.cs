/*
 * Stores one named payload in the keychain, in files under the persistent data path, or in both,
 * depending on availability and the constructor options. Saving turns XML or a string into a
 * stream and may LZMA-compress it behind a header of coder properties and original length. It may
 * then XOR it with a per-name key and writes it to the next of three rotating slots. Next it
 * writes a salted SHA-1 of the uncompressed data beside it, and only then records the new slot
 * number. Load reverses these steps on the slot recorded at construction and raises BadHashEvent
 * when the stored signature doesn't match. Saves run on new threads, and all instances share one
 * static lock around construction, loading and saving.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using UnityEngine;
using System.Text;
using System.Threading;
using SevenZip.Compression.LZMA;


// ---------------------------------------------------
// wraps the file/keychain saving steps together
public class FSaveFile
{
	// ---------------------------------------------------
	// loading, hash check
	// ---------------------------------------------------

	// ---------------------------------------------------
	protected const byte CycleCount = 3;
	static byte[] cSalt;
	static byte[] cXor;
	/// <summary>
	/// Cached once in the static constructor. Every file path below is built from it.
	/// </summary>
	public static string PersistentDataPath;

	// ---------------------------------------------------
	protected byte[] mSalt;
	protected byte[] mXor;
	protected string mBaseName;
	protected string mName;
	protected string mCycleFilename;
	protected string mFileName;
	protected string mBinFileName;
	protected string mSignatureFileName;
	/// <summary>
	/// Holds the decompressed data after a successful Load, and is null after a failed
	/// decompression.
	/// </summary>
	protected MemoryStream mDataStream;
	/// <summary>
	/// The slot last recorded as complete. A save writes to the slot after it.
	/// </summary>
	protected byte mCyclePosition;
	/// <summary>
	/// True from a Save call until its worker finishes or leaves through one of the early returns
	/// in the workers.
	/// </summary>
	protected bool mSaveInProgress;

	// options
	protected bool mCompress = true;
	protected bool mObfuscate = true;
	protected bool mPreferKeychain = true;
	protected bool mFileBackup = true;

	// ---------------------------------------------------
	protected bool mUseKeychain = true;
	protected bool mUseFile = true;
	// one lock for every instance: a reloaded player's new instance must not read or write the files of one name while
	// the old instance's worker is writing them
	protected static object mLock = new object();

	// ---------------------------------------------------
	static FSaveFile()
	{
		// These base keys are shared by all instances, and each instance copies them and mixes in
		// its own name.
		cSalt = Encoding.ASCII.GetBytes(
			"SAVE_FILE_SALT_PLACEHOLDER_0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000" );
		cXor = Encoding.ASCII.GetBytes(
			"SAVE_FILE_XOR_KEY_PLACEHOLDER_00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000" );

		PersistentDataPath = UnityEngine.Application.persistentDataPath;
	}

	// ---------------------------------------------------
	public FSaveFile( string name, bool compress = true, bool obfuscate = true, bool preferKeychain = true, bool fileBackup = true,
					  string salt = null, string xor = null )
	{
		mBaseName = name;
		mCycleFilename = Path.Combine( PersistentDataPath, mBaseName + ".cyc" );

		// sometimes we're defure defining these after upgrade
		mCompress = compress;
		mObfuscate = obfuscate;
		mPreferKeychain = preferKeychain;
		mFileBackup = fileBackup;

		// There are three outcomes. Without an available keychain, only files are used. With the
		// keychain and fileBackup, both stores are written. With the keychain and no backup, only
		// the keychain is used.
		mUseKeychain = mPreferKeychain && FKeychain.Available;
		mUseFile = !mUseKeychain || mFileBackup;

		// create a copy of the salt, since it migh be modified
		mSalt = (byte[])cSalt.Clone();
		if ( salt == null )
			salt = mBaseName;
		// Only the first saltBytes.Length bytes change, each XORed with the matching byte of the
		// name or the explicit salt, so different names get different salts. For example, the name
		// 'player' alters the first 6 bytes.
		byte[] saltBytes = Encoding.ASCII.GetBytes( salt );
		for ( int i = 0; i < saltBytes.Length; i++ )
			mSalt[i] ^= saltBytes[i % saltBytes.Length];

		// create a copy of the xor, since it migh be modified
		mXor = (byte[])cXor.Clone();
		if ( xor == null )
			xor = mBaseName;
		// The XOR key is derived from the name in the same way as the salt.
		byte[] xorBytes = Encoding.ASCII.GetBytes( xor );
		for ( int i = 0; i < xorBytes.Length; i++ )
			mXor[i] ^= xorBytes[i % xorBytes.Length];

		// get cycling position up, and down
		lock ( mLock )
		{
			// The constructor takes the shared lock so it doesn't read the cycle record while
			// another instance's worker is rewriting it.
			DetermineCyclePosition();
		}

		// setup the file names for load (for save we'll always need an update first)
		UpdateFilenames( mCyclePosition );
	}

	// Part of the public API. Gets called when a session's data appears to be untrustable
	public static event Action BadHashEvent;

	// ---------------------------------------------------
	public bool SaveInProgess { get { return mSaveInProgress; } }
	public MemoryStream DataStream { get { return mDataStream; } }

	public string DataAsUTF8String
	{
		get
		{
			lock ( mLock )
			{
				// Null until a Load succeeds, and again after a failed decompression. Otherwise
				// the whole buffer is decoded as UTF-8, regardless of Position.
				if ( mDataStream == null ) return null;
				return Encoding.UTF8.GetString( mDataStream.ToArray() );
			}
		}
	}

	// ---------------------------------------------------
	public bool Load()
	{
		lock ( mLock )
		{
			byte[] fromStore = null;
			// The keychain wins when both stores are in use, and the file is read only if the
			// keychain returned nothing.
			if ( mUseKeychain )
			{
				fromStore = FKeychain.GetBytes( mName );
			}
			if ( fromStore == null && mUseFile )
			{
				try
				{
					if ( mCompress || mObfuscate )
						fromStore = File.ReadAllBytes( mBinFileName );
					else
						fromStore = File.ReadAllBytes( mFileName );
				}
				catch ( Exception )
				{
					return false;
				}
			}
			if ( fromStore == null )
				return false;

			// deobfuscate
			if ( mObfuscate )
			{
				// The XOR is undone before decompression because SaveWorker applies it after
				// compression.
				for ( int i = 0; i < fromStore.Length; i++ )
				{
					fromStore[i] ^= mXor[i % mXor.Length]; // mXor is never empty
				}
			}

			SevenZip.Compression.LZMA.Decoder d = new SevenZip.Compression.LZMA.Decoder();
			var inStream = new MemoryStream( fromStore );
			// decompress
			if ( mCompress )
			{
				mDataStream = new MemoryStream();
				try
				{
					// Read the decoder properties
					byte[] properties = new byte[5];
					// The layout comes from SaveWorker: 5 bytes of LZMA coder properties, then the
					// original length as BitConverter's 8-byte long, then the compressed stream.
					inStream.Read( properties, 0, 5 );

					//Read the decoder properties
					d.SetDecoderProperties( properties );

					//Read in the decompress file size (in bytes)
					byte[] fileLengthBytes = new byte[8];
					inStream.Read( fileLengthBytes, 0, 8 );
					long fileLength = BitConverter.ToInt64( fileLengthBytes, 0 );

					// decompress
					d.Code( inStream, mDataStream, inStream.Length, fileLength, null );
				}
				catch ( Exception )
				{
					// Any decode error leaves no data and reports failure, and the signature is
					// not checked.
					mDataStream = null;
					return false;
				}
			}
			else
				mDataStream = inStream;

			// check hash codes, try to fire up BadHashEvent
			mDataStream.Position = 0;
			string sha1 = FUtil.Concat( mDataStream.ToArray(), mSalt ).SHA1HashToString();
			string serverSha1 = null;
			if ( mUseKeychain )
			{
				serverSha1 = FKeychain.GetString( mName + "_sig", false );
			}
			// The .sig file is read only when the keychain gave no signature, and its text is
			// trimmed before the comparison.
			if ( String.IsNullOrEmpty( serverSha1 ) && mUseFile && File.Exists( mSignatureFileName ) )
			{
				StreamReader sha1File = new StreamReader( mSignatureFileName );
				serverSha1 = sha1File.ReadToEnd();
				serverSha1 = serverSha1.Trim();
				sha1File.Close();
			}

			// A missing signature also counts as a mismatch. The event is only a notification:
			// Load still returns true and the data stays in DataStream.
			if ( serverSha1 != sha1 && BadHashEvent != null )
			{
				BadHashEvent();
			}

			return true;
		}
	}

	// ---------------------------------------------------
	// saving
	// ---------------------------------------------------
	public void Save( XmlElement root )
	{
		lock ( mLock )
		{
			mSaveInProgress = true;
			// The lock is held only while the thread starts. The worker takes the same lock, so it
			// waits until this call returns, and saves from separate calls run one at a time in no
			// guaranteed order.
			Thread workerThread = new Thread( SaveWorkerXml );
			workerThread.Start( root );
		}
	}

	// ---------------------------------------------------
	public void Save( string str )
	{
		lock ( mLock )
		{
			mSaveInProgress = true;
			Thread workerThread = new Thread( SaveWorkerString );
			workerThread.Start( str );
		}
	}

	// ---------------------------------------------------
	public void Save( MemoryStream stream )
	{
		lock ( mLock )
		{
			mSaveInProgress = true;
			Thread workerThread = new Thread( SaveWorker );
			workerThread.Start( stream );
		}
	}

	// ---------------------------------------------------
	public void SaveWorkerXml( object rootObj )
	{
		lock ( mLock )
		{
			XmlElement root = rootObj as XmlElement;
			if ( root == null )
			{
				mSaveInProgress = false;
				return;
			}

			// The lock is re-entrant for the same thread, so calling on to SaveWorkerString and
			// SaveWorker while holding it doesn't deadlock.
			SaveWorkerString( root.ConvertDocToString() );
		}
	}

	// ---------------------------------------------------
	public void SaveWorkerString( object stringObj )
	{
		lock ( mLock )
		{
			string str = stringObj as string;
			if ( str == null )
			{
				mSaveInProgress = false;
				return;
			}

			// The string is written as UTF-8, StreamWriter's default, and the stream is rewound so
			// the compressor reads from the start.
			MemoryStream memStream = new MemoryStream();
			StreamWriter xmlStream = new StreamWriter( memStream );

			xmlStream.Write( str );
			xmlStream.Flush();
			memStream.Position = 0;

			SaveWorker( memStream );
		}
	}

	// ---------------------------------------------------
	public void SaveWorker( object streamObj )
	{
		lock ( mLock )
		{
			// make sure we're not accidentally overwriting the previously good save
			byte newCyclePosition = (byte)( ( mCyclePosition + 1 ) % CycleCount );
			// Switching first points mName and every file path at the next slot, which leaves the
			// slot of the last completed save untouched. With 3 slots, position 2 moves to 0.
			UpdateFilenames( newCyclePosition );

			MemoryStream savingDataStream = streamObj as MemoryStream;
			if ( savingDataStream == null )
			{
				mSaveInProgress = false;
				return;
			}

			var compressor = new SevenZip.Compression.LZMA.Encoder();

			MemoryStream outputStream;

			// compress
			if ( mCompress )
			{
				// The header matches what Load reads: coder properties, then the 8-byte
				// uncompressed length, then the data encoded with unknown sizes (-1).
				outputStream = new MemoryStream();
				// Write the encoder properties
				compressor.WriteCoderProperties( outputStream );

				// Write the decompressed file size
				outputStream.Write( BitConverter.GetBytes( savingDataStream.Length ), 0, 8 );

				// compress
				compressor.Code( savingDataStream, outputStream, -1, -1, null );
			}
			else
				outputStream = savingDataStream;

			var compressedData = outputStream.ToArray();

			// obfuscate
			if ( mObfuscate )
			{
				for ( int i = 0; i < compressedData.Length; i++ )
				{
					compressedData[i] ^= mXor[i % mXor.Length]; // mXor is never empty
				}
			}

			// The keychain is written even when the file write below later fails.
			if ( mUseKeychain )
			{
				FKeychain.SetBytes( mName, compressedData );
			}

			if ( mUseFile )
			{
				BinaryWriter outFile = null;
				try
				{
					if ( mCompress || mObfuscate )
						outFile = new BinaryWriter( File.Create( mBinFileName ) );
					else
						outFile = new BinaryWriter( File.Create( mFileName ) );
					if ( outFile == null )
					{
						Debug.LogWarning( "Open file for writing failed: " + mBinFileName );
						mSaveInProgress = false;
						return;
					}

					outFile.Write( compressedData );
					outFile.Close();
				}
				catch ( Exception e )
				{
					// On failure the writer is closed if it was opened. The save stops before the
					// signature and cycle position are written, so the recorded slot still names
					// the previous save.
					if ( outFile != null )
					{
						try { outFile.Close(); } catch ( Exception ) { }
					}
					Debug.LogWarning( "Writing save file failed: " + mBinFileName + " " + e.Message );
					mSaveInProgress = false;
					return;
				}
			}

			// sha1 hash the xml, then write it to a side file
			string sha1 = FUtil.Concat( savingDataStream.ToArray(), mSalt ).SHA1HashToString();

			// The signature is kept under '<name>_sig' in the keychain and in the .sig file beside
			// the data.
			if ( mUseKeychain )
			{
				FKeychain.SetString( mName + "_sig", sha1, false );
			}

			if ( mUseFile )
			{
				try
				{
					StreamWriter sha1File = File.CreateText( mSignatureFileName );
					sha1File.Write( sha1 );
					sha1File.Close();
				}
				catch ( Exception e )
				{
					Debug.LogWarning( "Writing signature file failed: " + mSignatureFileName + " " + e.Message );
					mSaveInProgress = false;
					return;
				}
			}

			// write cycle position
			SaveCyclePosition( newCyclePosition );

			// Reached after the cycle write has been tried, whatever its result.
			mSaveInProgress = false;
		}
	}

	public void Delete()
	{
		if ( mUseKeychain )
		{
			// Keychain entries aren't removed here, so any instance that uses the keychain throws
			// before touching files.
			throw new Exception( String.Format( "FSaveFile.Delete doesn't work on the keychain (Filename: {0})", this.mFileName ) );
		}

		// Each slot's plain, .bin and .sig files are removed. Individual delete errors are
		// swallowed so that one failure doesn't stop the rest.
		for ( byte cyclePosition = 0; cyclePosition < CycleCount; cyclePosition++ )
		{
			UpdateFilenames( cyclePosition );

			try
			{
				if ( File.Exists( mFileName ) )
					File.Delete( mFileName );
			}
			catch ( Exception )
			{
			}

			try
			{
				if ( File.Exists( mBinFileName ) )
					File.Delete( mBinFileName );
			}
			catch ( Exception )
			{
			}

			try
			{
				if ( File.Exists( mSignatureFileName ) )
					File.Delete( mSignatureFileName );
			}
			catch ( Exception )
			{
			}

			try
			{
				if ( File.Exists( mSignatureFileName ) )
					File.Delete( mSignatureFileName );
			}
			catch ( Exception )
			{
			}
		}

		try
		{
			if ( File.Exists( mCycleFilename ) )
				File.Delete( mCycleFilename );
		}
		catch ( Exception )
		{
		}

		// Afterwards the instance points at slot 0, the same position DetermineCyclePosition picks
		// when no record exists.
		mCyclePosition = 0;
		UpdateFilenames( mCyclePosition );
	}

	// ---------------------------------------------------
	// private implementation
	// ---------------------------------------------------

	// ---------------------------------------------------
	protected void DetermineCyclePosition()
	{
		byte[] bytes = null;
		if ( mUseKeychain )
		{
			// The keychain record is checked first, and a missing value or one that isn't a single
			// byte falls back to the .cyc file.
			bytes = FKeychain.GetBytes( mBaseName + "_cyc" );
		}

		if ( bytes == null || bytes.Length != 1 )
		{
			if ( mUseFile && File.Exists( mCycleFilename ) )
			{
				try
				{
					bytes = File.ReadAllBytes( mCycleFilename );
				}
				catch ( Exception )
				{
				}
			}
		}

		// Anything other than exactly one byte, including an unreadable file, resets to slot 0.
		if ( bytes != null && bytes.Length == 1 )
		{
			mCyclePosition = bytes[0];
		}
		else
		{
			mCyclePosition = 0;
		}
	}

	// ---------------------------------------------------
	protected bool SaveCyclePosition( byte cyclePosition )
	{
		byte[] bytes = new byte[] { cyclePosition };

		// Both stores are updated when in use. A file failure returns false and leaves
		// mCyclePosition unchanged, even though the keychain already holds the new value.
		if ( mUseKeychain )
		{
			FKeychain.SetBytes( mBaseName + "_cyc", bytes );
		}

		if ( mUseFile )
		{
			try
			{
				BinaryWriter cycFile = new BinaryWriter( File.Create( mCycleFilename ) );
				cycFile.Write( bytes );
				cycFile.Close();
			}
			catch ( Exception e )
			{
				Debug.LogWarning( "Open file for writing failed: " + mCycleFilename + " " + e.Message );
				return false;
			}
		}

		mCyclePosition = cyclePosition;
		return true;
	}

	// ---------------------------------------------------
	protected void UpdateFilenames( byte cyclePosition )
	{
		string modifier;
		// Slot 0 keeps the bare name, and other slots add a suffix. For base 'save', slot 2 gives
		// 'save_2', 'save_2.bin' and 'save_2.sig', with keychain keys 'save_2' and 'save_2_sig'.
		if ( cyclePosition == 0 )
			modifier = String.Empty;
		else
			modifier = "_" + cyclePosition;

		mName = mBaseName + modifier;
		mFileName = Path.Combine( PersistentDataPath, mName );
		mBinFileName = mFileName + ".bin";
		mSignatureFileName = mFileName + ".sig";
	}
}
