using Common;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Bioverse
{
    [Serializable]
    public class Gene : IGene
    {
        /// <summary>
        /// There are always three codons. Index 0 is the address, 1 the parameter and 2 the command
        /// or enzyme code.
        /// </summary>
        public byte[] Codons { get; set; }

        public Gene()
        {
            this.Codons = new byte[3];
            this.Codons[0] = 0;
            this.Codons[1] = 0;
            this.Codons[2] = 0;
        }

        public Gene(byte FirstCodon, byte SecondCodon, byte ThirdCodon)
        {
            this.Codons = new byte[] { FirstCodon, SecondCodon, ThirdCodon };
        }

        public override string ToString()
        {
            return String.Format("({0}),({1}),({2})", this.Codons[0], this.Codons[1], this.Codons[2]);
        }

        public Color Color
        {
            get
            {
                // Each codon is multiplied by 10 and truncated to a byte, so values above 25 wrap
                // around. For example 26 gives 260, which becomes 4.
                return System.Windows.Media.Color.FromRgb((byte)(this.Codons[0] * 10), (byte)(this.Codons[1] * 10), (byte)(this.Codons[2] * 10));
            }
        }

        public void Mutate(Random Seed)
        {
            // Picks index 1 or 2, because the upper bound of Next is exclusive.
            int Chosen = Seed.Next(1, 3); //Mutate only lower two codons, not the addressing one.
            int limit = 256;
            // A command code below 25 stays below 25. Any other codon can mutate to any byte
            // value.
            if (Chosen == 2 && Codons[2] < 25) limit = 25;
            byte MutatedValue = (byte)Seed.Next(0 ,limit);
            this.Codons[Chosen] = MutatedValue;
        }

        public IGene Clone()
        {
            return new Gene(this.Codons[0], this.Codons[1], this.Codons[2]);
        }

        /// <summary>
        /// First picks genes to duplicate, then for each pick either deletes the original or
        /// inserts a clone in front of the gene with the same address. Jumps and addresses are
        /// renumbered only if some gene was picked. The return value is the number of genes.
        /// </summary>
        internal static int GeneDuplication(List<IGene>[] GenoType, IMutator mutator)
        {
            List<IGene>[] duplicates = new List<IGene>[GenoType.Length];
            bool rewire = false;
            for (int i = 0; i < GenoType.Length; i++)
            {
                duplicates[i] = new List<IGene>();
                for (int j = 0; j < GenoType[i].Count; j++)
                {
                    if (mutator.ShouldMutate())
                    {
                        duplicates[i].Add(GenoType[i][j]);
                        rewire = true;
                    }
                }
            }
            for (int i = 0; i < duplicates.Length; i++)
            {
                for (int j = 0; j < duplicates[i].Count; j++)
                {
                    if (mutator.ShouldDelete())
                    {
                        // When a gene is deleted, only its first reference is removed. This runs
                        // before the insert, so a deleted gene is never cloned. A chromosome's last
                        // gene is kept, so no chromosome becomes empty.
                        if (GenoType[i].Count > 1) GenoType[i].Remove(duplicates[i][j]);
                        continue;
                    }
                    // Addresses can repeat after a clone is inserted, so the match is the first
                    // gene with that address. This is the clone when it was inserted earlier.
                    int oldlocation = GenoType[i].FindIndex(x => x.Codons[Processor.Constants[ByteConstants.ADDRESS_CODON]] == duplicates[i][j].Codons[Processor.Constants[ByteConstants.ADDRESS_CODON]]);
                    GenoType[i].Insert(oldlocation, duplicates[i][j].Clone());
                }
            }
            if (rewire) _rewireGenoType(GenoType);
            return GenoType.Sum(x => x.Count);
        }

        /// <summary>
        /// Points JUMP and GOTO targets at their new index before addresses are renumbered, so the
        /// targets are looked up by the old addresses. The second loop numbers each chromosome
        /// upwards from its first gene's address. Both loops assume no chromosome is empty.
        /// </summary>
        private static void _rewireGenoType(List<IGene>[] GenoType)
        {
            for (int i = 0; i < GenoType.Length; i++)
            {
                for (int j = 0; j < GenoType[i].Count; j++)
                {
                    IGene gene = GenoType[i][j];
                    if (gene.Codons[2] != Processor.GetCommandCode(Command.jumpIf) && gene.Codons[2] != Processor.GetCommandCode(Command.setPP)) continue;
                    // Get the address to be jumped to.
                    byte address = gene.Codons[1];
                    // If no gene has that address, the index is -1 and the target becomes one
                    // below the base address.
                    int index = GenoType[i].FindIndex(x => x.Codons[0] == address);// find the new address.
                    gene.Codons[1] = (byte)(GenoType[i][0].Codons[0] + index);// calculate the address in the new genotype
                }
            }
            for (int i = 0; i < GenoType.Length; i++)
            {
                byte newAddress = GenoType[i][0].Codons[0];
                for (int j = 0; j < GenoType[i].Count; j++)
                {
                    GenoType[i][j].Codons[0] = newAddress;
                    newAddress++;
                }
            }
        }
    }
}
