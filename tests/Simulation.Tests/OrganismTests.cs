using Bioverse;
using Common.Interfaces;
using Xunit;

namespace Simulation.Tests
{
    public class OrganismTests
    {
        [Fact]
        public void CriticalMassIsTheGeneCountOfTheChromosome()
        {
            IGene[] genes = new IGene[8];
            for (byte i = 0; i < 7; i++)
            {
                genes[i] = new Gene((byte)(10 + i), 0, 19);
            }
            Organism organism = new Organism(20, 20);
            organism.CreateGenome(new IChromosome[] { new Chromosome { Genes = genes } });
            Assert.Equal(7, organism.CriticalMass);
        }
    }
}
