/*
 * Wraps a Mersenne Twister to give integer, float and double ranges. It can be seeded for
 * repeatable sequences, and its state can be saved and restored. Generic is a shared, unseeded
 * instance.
 */
using System;
using NPack;

public class FRandom {
  public static FRandom Generic = new FRandom();

  protected MersenneTwister mMT;
  /// <summary>
  /// -1 marks a generator built without a fixed seed.
  /// </summary>
  protected int mSeed = -1;

  public FRandom() {
    mMT = new MersenneTwister();
  }

  public FRandom(int seed) {
    SetSeed(seed);
  }

  public int Seed {
    get { return mSeed; }
  }

  public void SetSeed(int seed) {
    mSeed = seed;
    // Any negative seed gives an unseeded generator, but Seed still reports the negative value.
    if (seed < 0) {
      mMT = new MersenneTwister();
    } else {
      mMT = new MersenneTwister(seed);
    }
  }

  public UInt32 RangeUInt(UInt32 minInclusive, UInt32 maxInclusive) {
    return mMT.NextUInt32(minInclusive, maxInclusive + 1);
  }

  public int RangeInt(int minInclusive, int maxInclusive) {
    // The +1 makes the upper bound inclusive. With int.MaxValue it overflows to int.MinValue.
    return mMT.Next(minInclusive, maxInclusive + 1);
  }

  public int RangeIntExclusive(int minInclusive, int maxExclusive) {
    return mMT.Next(minInclusive, maxExclusive);
  }

  public float RangeFloat(float min, float max) {
    // Dividing by UInt32.MaxValue puts val in 0..1 inclusive, so the result can equal max.
    float val = ((float)mMT.NextUInt32()) / ((float)UInt32.MaxValue);

    float result = (min + (max - min) * val);
    return result;
  }

  public double RangeDouble(double min, double max) {
    double val = mMT.NextDouble(true);

    double result = (min + (max - min) * val);
    return result;
  }

  // Array length is state length + 1.  The last element is the index into the array.
  public uint[] CopyState() {
    // Appends the current index after the state words, which is the layout SetState reads back.
    int len = mMT.GetState().Length;
    uint[] result = new uint[len + 1];
    Array.Copy(mMT.GetState(), result, len);
    result[len] = (uint)mMT.GetIndex();
    return result;
  }

  public void SetState(uint[] state) {
    // The last element is taken as the index and cast to short.
    mMT = new MersenneTwister(state, (short)state[state.Length - 1]);
  }

}
