// Stand-in for NPack's MersenneTwister: an MT19937 generator whose state and index can be saved and restored.
using System;

namespace NPack
{
	/// <summary>
	/// Unlike NPack's MersenneTwister, which derives from System.Random, this class has no base
	/// type, so it cannot be passed where a Random is expected.
	/// </summary>
	public class MersenneTwister
	{
		protected const int cN = 624;
		protected const int cM = 397;
		protected const uint cMatrixA = 0x9908b0dfU;
		protected const uint cUpperMask = 0x80000000U;
		protected const uint cLowerMask = 0x7fffffffU;

		protected uint[] mState = new uint[cN];
		protected short mIndex;

		public MersenneTwister()
			: this( Environment.TickCount ^ (int)DateTime.UtcNow.Ticks )
		{
		}

		public MersenneTwister( int seed )
		{
			mState[0] = (uint)seed;
			for ( int i = 1; i < cN; i++ )
				mState[i] = 1812433253U * ( mState[i - 1] ^ ( mState[i - 1] >> 30 ) ) + (uint)i;
			mIndex = cN;
		}

		public MersenneTwister( uint[] state, short index )
		{
			if ( state == null || state.Length < cN )
				throw new ArgumentException( "MersenneTwister: state needs " + cN + " words" );
			if ( index < 0 || index > cN )
				throw new ArgumentOutOfRangeException( "index" );
			Array.Copy( state, mState, cN );
			mIndex = index;
		}

		public uint[] GetState()
		{
			return (uint[])mState.Clone();
		}

		public short GetIndex()
		{
			return mIndex;
		}

		public uint NextUInt32()
		{
			if ( mIndex >= cN )
				Twist();

			uint y = mState[mIndex++];
			y ^= y >> 11;
			y ^= ( y << 7 ) & 0x9d2c5680U;
			y ^= ( y << 15 ) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		public uint NextUInt32( uint minValue, uint maxValue )
		{
			if ( maxValue <= minValue )
				return minValue;
			ulong range = maxValue - minValue;
			return minValue + (uint)( ( (ulong)NextUInt32() * range ) >> 32 );
		}

		public int Next( int minValue, int maxValue )
		{
			if ( minValue > maxValue )
				throw new ArgumentOutOfRangeException( "minValue", "minValue is greater than maxValue" );
			ulong range = (ulong)( (long)maxValue - minValue );
			return (int)( minValue + (long)( ( (ulong)NextUInt32() * range ) >> 32 ) );
		}

		public double NextDouble( bool includeOne )
		{
			ulong a = NextUInt32() >> 5;
			ulong b = NextUInt32() >> 6;
			double bits53 = a * 67108864.0 + b;
			return includeOne ? bits53 / 9007199254740991.0 : bits53 / 9007199254740992.0;
		}

		protected void Twist()
		{
			for ( int i = 0; i < cN; i++ )
			{
				uint y = ( mState[i] & cUpperMask ) | ( mState[( i + 1 ) % cN] & cLowerMask );
				uint next = mState[( i + cM ) % cN] ^ ( y >> 1 );
				if ( ( y & 1 ) != 0 )
					next ^= cMatrixA;
				mState[i] = next;
			}
			mIndex = 0;
		}
	}
}
