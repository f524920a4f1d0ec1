/*
 * Wraps a Mersenne Twister generator and adds seeding, inclusive and exclusive integer ranges,
 * float and double ranges, and state snapshots. The shared Generic instance uses the generator's
 * default seeding. SetSeed replaces the generator, so the sequence restarts from the given seed.
 * CopyState and SetState let a caller save the generator's position and rebuild it later.
 */
using System;
using UnityEngine;

public class FRandom
{
    public static FRandom Generic = new FRandom();
    public int Seed { get { return mSeed; } }

    protected NPack.MersenneTwister mMT;
    protected int mSeed = -1;//must start out as -1 since this is what the default seed is for this class

    public FRandom()
    {
        mMT = new NPack.MersenneTwister();
    }

    public FRandom(int seed)
    {
        SetSeed(seed);
    }

    public FRandom(Guid guidSeed)
    {
        byte[] guidBytes = guidSeed.ToByteArray();
        //mash the bytes of the guid together into 4
        for (int i = 0; i < 3; ++i)
        {
            guidBytes[i] ^= guidBytes[i + 4];
            guidBytes[i] ^= guidBytes[i + 8];
            guidBytes[i] ^= guidBytes[i + 12];
        }

        int seed = BitConverter.ToInt32(guidBytes, 0);
        // The sign is dropped so that SetSeed takes the seeded constructor and not the default
        // one.
        seed = Math.Abs(seed);
        SetSeed(seed);
    }

    public void SetSeed(int seed)
    {
        mSeed = seed;
        // Any negative seed, including the initial -1, selects the default-seeded generator, while
        // Seed still reports the value passed in.
        if (seed < 0)
            mMT = new NPack.MersenneTwister();
        else
            mMT = new NPack.MersenneTwister(seed);
    }

    public uint RangeUInt(uint minInclusive, uint maxInclusive)
    {
        // The +1 turns the inclusive max into the bound that RangeIntExclusive passes unchanged.
        // For example, RangeInt(1, 6) asks for Next(1, 7).
        return mMT.NextUInt32(minInclusive, (uint)maxInclusive + 1);
    }

    public int RangeInt(int minInclusive, int maxInclusive)
    {
        return mMT.Next(minInclusive, maxInclusive + 1);
    }

    public int RangeIntExclusive(int minInclusive, int maxExclusive)
    {
        return mMT.Next(minInclusive, maxExclusive);
    }


    public float RangeFloat(float min, float max)
    {
        // Dividing by uint.MaxValue maps the draw onto 0..1 with both ends reachable, so max
        // itself can be returned. For example, min 2, max 4 and a draw of one half gives 3.
        float randomVal = (float)mMT.NextUInt32() / (float)(uint.MaxValue);
        float val = (float)min + (max - min) * randomVal;
        return val;
    }

    public double RangeDouble(double min, double max)
    {
        double randomVal = mMT.NextDouble(true);
        double val = (double)min + (max - min) * randomVal;
        return val;
    }

	public Vector3 RangeVector3(float min, float max)
	{
		Vector3 result = new Vector3(RangeFloat(min, max), RangeFloat(min, max), RangeFloat(min, max));
		return result;
	}

    public uint[] CopyState()
    {
        // The snapshot is the generator's state words followed by one extra element that holds its
        // current index.
        int stateLen = mMT.GetState().Length;
        uint[] state = new uint[stateLen + 1];
        Array.Copy(mMT.GetState(), state, stateLen);
        state[stateLen] = (uint)mMT.GetIndex();
        return state;
    }

    public void SetState(uint[] state)
    {
        // The last element is read back as the index and cast to short. The whole array, index
        // included, is passed as the state.
        mMT = new NPack.MersenneTwister(state, (short)state[state.Length - 1]);
    }
}
