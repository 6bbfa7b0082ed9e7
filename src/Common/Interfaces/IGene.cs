/*
 * A gene is a codon byte array, cloneable and mutable from a Random.
 */
using System;

namespace Common.Interfaces
{
    public interface IGene
    {
        byte[] Codons { get; set; }

        IGene Clone();

        void Mutate(Random Seed);
    }
}
