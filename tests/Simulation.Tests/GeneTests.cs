/*
 * Checks Gene and the code around it. Mutation must keep the address codon and keep a command
 * below 25. Clone on genes and on chromosomes must copy the codons rather than share them. Color
 * must scale each codon by ten, GeneDuplication must insert a copy and renumber, and
 * Base25Converter must convert both ways. The fixed seed makes the 500 mutation steps repeat
 * exactly.
 */
using Bioverse;
using Common;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Simulation.Tests.Genomes;

namespace Simulation.Tests
{
    public class GeneTests
    {
        [Fact]
        public void MutateKeepsTheAddressAndACommandBelow25Below25()
        {
            Random random = new Random(7);
            // The command codon starts at 24, the top of the range below 25, so every step tests
            // the upper bound.
            Gene gene = new Gene(12, 0, 24);
            for (int i = 0; i < 500; i++)
            {
                gene.Mutate(random);
                Assert.Equal(12, gene.Codons[0]);
                Assert.True(gene.Codons[2] < 25);
            }
        }

        [Fact]
        public void CloneAndChromosomeCloneCopyDeep()
        {
            Gene gene = new Gene(1, 2, 3);
            IGene clone = gene.Clone();
            clone.Codons[1] = 9;
            Assert.Equal(new byte[] { 1, 2, 3 }, gene.Codons);

            Chromosome chromosome = new Chromosome { Genes = new IGene[] { gene, null } };
            IChromosome copy = chromosome.Clone();
            copy.Genes[0].Codons[1] = 9;
            Assert.Equal(2, gene.Codons[1]);
            Assert.Null(copy.Genes[1]);
        }

        [Fact]
        public void ColorMultipliesEachCodonBy10IntoAByte()
        {
            // 20, 1 and 26 times ten give 200, 10 and 260. 260 wraps in a byte to 4, which is 260
            // minus 256.
            System.Windows.Media.Color color = new Gene(20, 1, 26).Color;
            Assert.Equal(new byte[] { 200, 10, 4 }, new[] { color.R, color.G, color.B });
        }

        [Fact]
        public void GeneDuplicationClonesThe20thGeneAndRenumbersAddressesAndJumps()
        {
            // Twenty-five consume genes take addresses 10 to 34. Gene 0 jumps to 31 and gene 1
            // sets the pointer to 34, so two parameters point past the duplicated gene.
            List<IGene> genes = Enumerable.Range(0, 25).Select(i => (IGene)CommandGene((byte)(10 + i), 0, Command.consume)).ToList();
            genes[0] = CommandGene(10, 31, Command.jumpIf);
            genes[1] = CommandGene(11, 34, Command.setPP);
            IGene twentieth = genes[19];

            // As the asserts show, the copy goes in at index 19 and pushes the original twentieth
            // gene, address 29, to index 20. Addresses renumber to 10 through 35, and the
            // parameters 31 and 34 both become one higher because they lie past the insertion.
            int count = Gene.GeneDuplication(new[] { genes }, new RiggedMutator());

            Assert.Equal(26, count);
            Assert.Equal(Enumerable.Range(10, 26).Select(x => (byte)x), genes.Select(x => x.Codons[0]));
            Assert.Same(twentieth, genes[20]);
            Assert.NotSame(twentieth, genes[19]);
            Assert.Equal(twentieth.Codons.Skip(1), genes[19].Codons.Skip(1));
            Assert.Equal(32, genes[0].Codons[1]);
            Assert.Equal(35, genes[1].Codons[1]);
        }

        [Fact]
        public void Base25ConverterConvertsBothWaysAndFallsBackTo101010()
        {
            // Address codon 0 passes through unchanged, and 5 and 2 become 101 and 102.
            Assert.Equal(new byte[] { 0, 101, 102 }, Base25Converter.Base25ToBase125(new Gene(0, 5, 2)).Codons);
            Assert.Equal(new byte[] { 0, 5, 2 }, Base25Converter.Base125ToBase25(new Gene(0, 101, 102)).Codons);
            Assert.Equal(new byte[] { 24, 24, 24 }, Base25Converter.Base125ToBase25(Base25Converter.Base25ToBase125(new Gene(24, 24, 24))).Codons);
            // A codon pair the conversion does not accept gives 10, 10, 10 instead of throwing.
            Assert.Equal(new byte[] { 10, 10, 10 }, Base25Converter.Base125ToBase25(new Gene(0, 230, 100)).Codons);
        }
    }
}
