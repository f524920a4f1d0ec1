// Stand-in for the 7-Zip LZMA SDK's Encoder and Decoder (SevenZip.Compression.LZMA): same calls, the data is a Deflate stream.
using System;
using System.IO;
using System.IO.Compression;

namespace SevenZip.Compression.LZMA
{
	public class Encoder
	{
		public const byte cFormatDeflate = 1;
		public const int cWindowSize = 32768;

		/// <summary>
		/// Unlike the SDK, which writes the LZMA lc/lp/pb byte and dictionary size, this stub
		/// writes its own format tag and window size. Its output is Deflate, which real LZMA
		/// decoders cannot read.
		/// </summary>
		public void WriteCoderProperties( Stream outStream )
		{
			byte[] properties = new byte[5];
			properties[0] = cFormatDeflate;
			BitConverter.GetBytes( cWindowSize ).CopyTo( properties, 1 );
			outStream.Write( properties, 0, properties.Length );
		}

		public void Code( Stream inStream, Stream outStream, long inSize, long outSize, IProgress<long> progress )
		{
			long read = 0;
			byte[] buffer = new byte[81920];
			using ( DeflateStream deflate = new DeflateStream( outStream, CompressionLevel.Optimal, true ) )
			{
				while ( inSize < 0 || read < inSize )
				{
					int count = buffer.Length;
					if ( inSize >= 0 )
						count = (int)Math.Min( count, inSize - read );
					count = inStream.Read( buffer, 0, count );
					if ( count <= 0 )
						break;
					deflate.Write( buffer, 0, count );
					read += count;
					if ( progress != null )
						progress.Report( read );
				}
			}
		}
	}

	public class Decoder
	{
		public void SetDecoderProperties( byte[] properties )
		{
			if ( properties == null || properties.Length < 5 )
				throw new InvalidDataException( "LZMA: properties must be 5 bytes" );
			if ( properties[0] != Encoder.cFormatDeflate || BitConverter.ToInt32( properties, 1 ) != Encoder.cWindowSize )
				throw new InvalidDataException( "LZMA: unknown coder properties" );
		}

		public void Code( Stream inStream, Stream outStream, long inSize, long outSize, IProgress<long> progress )
		{
			long written = 0;
			byte[] buffer = new byte[81920];
			using ( DeflateStream inflate = new DeflateStream( inStream, CompressionMode.Decompress, true ) )
			{
				while ( outSize < 0 || written < outSize )
				{
					int count = buffer.Length;
					if ( outSize >= 0 )
						count = (int)Math.Min( count, outSize - written );
					count = inflate.Read( buffer, 0, count );
					if ( count <= 0 )
						break;
					outStream.Write( buffer, 0, count );
					written += count;
					if ( progress != null )
						progress.Report( written );
				}
			}
			if ( outSize >= 0 && written != outSize )
				throw new InvalidDataException( "LZMA: data ended after " + written + " of " + outSize + " bytes" );
		}
	}
}
