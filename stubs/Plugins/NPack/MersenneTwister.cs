// Replacement for NPack's MersenneTwister plug-in: the MT19937 generator (Matsumoto and Nishimura, 1998),
// written from its definition, with the state access FRandom uses to save and restore a sequence.
using System;

namespace NPack
{
	public class MersenneTwister
	{
		const int N = 624;
		const int M = 397;
		const uint MatrixA = 0x9908b0dfU;
		const uint UpperMask = 0x80000000U;
		const uint LowerMask = 0x7fffffffU;

		uint[] mt = new uint[N];
		short mti;

		public MersenneTwister() : this((int)DateTime.Now.Ticks) { }

		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (int i = 1; i < N; i++)
				mt[i] = 1812433253U * (mt[i - 1] ^ (mt[i - 1] >> 30)) + (uint)i;
			mti = N;
		}

		// Goes on from a saved state: its first N words, and the index of the next word to temper.
		public MersenneTwister(uint[] state, short index)
		{
			Array.Copy(state, mt, N);
			mti = index;
		}

		public uint[] GetState() { return (uint[])mt.Clone(); }

		public short GetIndex() { return mti; }

		public uint NextUInt32()
		{
			if (mti >= N)
			{
				int k;
				uint y;
				for (k = 0; k < N - M; k++)
				{
					y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
					mt[k] = mt[k + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				for (; k < N - 1; k++)
				{
					y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
					mt[k] = mt[k + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				mti = 0;
			}

			uint r = mt[mti++];
			r ^= r >> 11;
			r ^= (r << 7) & 0x9d2c5680U;
			r ^= (r << 15) & 0xefc60000U;
			r ^= r >> 18;
			return r;
		}

		// In [minValue, maxValue); minValue when the range is empty.
		public uint NextUInt32(uint minValue, uint maxValue)
		{
			if (maxValue <= minValue) return minValue;
			return minValue + (uint)(((ulong)NextUInt32() * (maxValue - minValue)) >> 32);
		}

		// In [minValue, maxValue); minValue when the range is empty.
		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue) return minValue;
			return (int)(minValue + (long)(((ulong)NextUInt32() * (ulong)((long)maxValue - minValue)) >> 32));
		}

		// In [0, 1] with includeOne, else in [0, 1).
		public double NextDouble(bool includeOne)
		{
			return NextUInt32() * (includeOne ? 1.0 / 4294967295.0 : 1.0 / 4294967296.0);
		}
	}
}
