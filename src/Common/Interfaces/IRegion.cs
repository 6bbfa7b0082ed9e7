/*
 * A region with a colour pool, an upper bound, and random pixel placement.
 */
using System;

namespace Common.Interfaces
{
    public interface IRegion
    {
        IGene[] ColorPool { get; set; }

        int UpperBound { get; }

        void AddPixel(byte mass, Random random);

        int GetRandomY(Random random);
    }
}
