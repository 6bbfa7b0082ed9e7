using Bioverse;
using Common;
using Common.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// Processor's constructor rewires the shared instruction set, so organisms are not built on
// several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Simulation.Tests
{
    /// <summary>
    /// Builds genes, organisms and grids the way a caller does.
    /// </summary>
    internal static class Genomes
    {
        internal static Gene CommandGene(byte address, byte parameter, Command command)
        {
            return new Gene(address, parameter, Processor.GetCommandCode(command));
        }

        internal static Gene Enzyme(byte address, Gene color)
        {
            Gene enzyme = Base25Converter.Base25ToBase125(color);
            enzyme.Codons[0] = address;
            return enzyme;
        }

        internal static Organism Organism(int x, int y, params IGene[] genes)
        {
            Organism organism = new Organism(x, y);
            organism.CreateGenome(new IChromosome[] { new Chromosome { Genes = genes } });
            return organism;
        }

        /// <summary>
        /// Consumes and jumps back, so with enough energy it splits every round.
        /// </summary>
        internal static Organism Splitter(int x, int y)
        {
            return Organism(x, y, CommandGene(10, 0, Command.consume), CommandGene(11, 9, Command.setPP));
        }

        internal static Resource[,] Grid(int rows, int columns)
        {
            Resource[,] grid = new Resource[rows, columns];
            grid.Populate();
            return grid;
        }

        /// <summary>
        /// Puts a pixel of mass 9 in the colour under the organism and returns what it senses.
        /// </summary>
        internal static byte SenseColor(Organism organism, Gene color)
        {
            Resource[,] grid = Grid(10, 10);
            grid[organism.PositionX, organism.PositionY].TryAddPixel(color, 9, organism.PositionX, organism.PositionY);
            organism.ResourceTable = grid;
            return organism.Sense(0, 0);
        }

        internal static int Mass(Tube tube)
        {
            return tube.GetOrganisms().Sum(x => x.CriticalMass + x.Energy) + tube.GetResources().Sum(x => x.Mass);
        }

        internal static string Info(Tube tube, string label)
        {
            return tube.TubeInfo().Single(x => x.StartsWith(label)).Substring(label.Length);
        }

        internal static List<byte[]> Codons(List<IGene> genes)
        {
            return genes.Select(x => (byte[])x.Codons.Clone()).ToList();
        }
    }
}
