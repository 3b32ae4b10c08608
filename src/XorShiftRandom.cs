/*
 * Generates pseudo-random numbers with a 128-bit xorshift-plus generator seeded from two GUID hash
 * codes; NextDouble and NextULong advance one shared state.
 */
using System;

public class XorShiftRandom
{
    private ulong state0;

    private ulong state1;

    public double NextDouble()
    {
        ulong nextState0 = state1;
        state0 ^= state0 << 23;
        ulong nextState1 = state0 ^ state1 ^ (state0 >> 17) ^ (state1 >> 26);
        ulong sum = nextState1 + state1;
        // Keeps the low 31 bits of the sum and scales them by 2^-31, giving a value in [0, 1).
        double result = 4.656612873077393E-10 * (2147483647uL & sum);
        state0 = nextState0;
        state1 = nextState1;
        return result;
    }

    public XorShiftRandom()
    {
        state0 = (ulong)Guid.NewGuid().GetHashCode();
        state1 = (ulong)Guid.NewGuid().GetHashCode();
    }

    public int NextInt(int min, int max)
    {
        int range = max - min;
        // max is exclusive: min 2 and max 5 give range 3 and results 2 to 4.
        return min + (int)(NextDouble() * range);
    }

    public ulong NextULong()
    {
        ulong nextState0 = state1;
        state0 ^= state0 << 23;
        ulong nextState1 = state0 ^ state1 ^ (state0 >> 17) ^ (state1 >> 26);
        ulong result = nextState1 + state1;
        state0 = nextState0;
        state1 = nextState1;
        return result;
    }
}
