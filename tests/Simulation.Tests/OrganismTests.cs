/*
 * Tests Organism through genome building, execution, feeding, sensing, moving and inheritance. The
 * Genomes helpers build the genes, whose addresses start at 10, and a 10 by 10 resource grid. Each
 * test sets Cycle, LifeTime, position or ResourceTable directly and calls Consume, Sense, Move or
 * Act one at a time, so every expectation follows from a handful of genes. Red and Blue are
 * base-25 colours that Enzyme turns into enzyme genes. SenseColor returns 9 only when the organism
 * has an enzyme matching the pixel's colour.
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
    public class OrganismTests
    {
        private static readonly Gene Red = new Gene(20, 10, 5);
        private static readonly Gene Blue = new Gene(1, 10, 1);

        [Fact]
        public void CreateGenomeReadsEachChromosomeToANullOrItsEndAndSkipsCommand255()
        {
            Organism organism = new Organism(5, 5);
            organism.CreateGenome(new IChromosome[]
            {
                new Chromosome { Genes = new IGene[] { CommandGene(10, 0, Command.consume), new Gene(11, 0, 255), Enzyme(12, Red), null, CommandGene(13, 0, Command.move) } },
                new Chromosome { Genes = new IGene[] { CommandGene(20, 0, Command.consume), CommandGene(21, 0, Command.move) } }
            });

            // Chromosome one stops at the null and drops the code-255 gene, which leaves consume
            // and the enzyme. Chromosome two keeps its two genes, so the gene counts are 2 and 2
            // and the critical mass is 4. The move after the null is never read.
            Assert.Equal(4, organism.CriticalMass);
            Assert.Equal(new[] { 2, 2 }, organism.Genotype.Select(x => x.Count));
            Assert.Equal(9, SenseColor(organism, Red));

            string[] phenotype = organism.PrintPhenotype();
            // The phenotype has 256 slots per chromosome, 512 for two. Chromosome two's address 21
            // sits at 256 + 21, and an address with no gene reads as null_command.
            Assert.Equal(512, phenotype.Length);
            Assert.Equal("Address: 10" + Environment.NewLine + "Instruction: consume, Param 0", phenotype[10]);
            Assert.Equal("Address: 21" + Environment.NewLine + "Instruction: move, Param 0", phenotype[256 + 21]);
            Assert.Equal("Address: 30" + Environment.NewLine + "Instruction: null_command, Param 0", phenotype[30]);
        }

        [Fact]
        public void CreateGenomeFromGeneListsCountsEveryGeneAndSetsEnzymes()
        {
            Organism organism = new Organism(5, 5);
            organism.CreateGenome(new[]
            {
                new List<IGene> { CommandGene(10, 0, Command.consume), Enzyme(11, Blue) },
                new List<IGene> { CommandGene(10, 0, Command.move) }
            });

            Assert.Equal(3, organism.CriticalMass);
            Assert.Equal(9, SenseColor(organism, Blue));
        }

        [Fact]
        public void ActRunsTheGenomeWithinItsCycleBudgetAndMovesCostMoveCost()
        {
            Tube tube = new Tube();
            // The genes are setGA 1, then move, then setPP 9, which loops back to address 10.
            Organism organism = Organism(20, 20, CommandGene(10, 1, Command.setGA), CommandGene(11, 0, Command.move), CommandGene(12, 9, Command.setPP));
            tube.AddOrganism(organism);

            // With two cycles the organism is still at x 20 and stops with gene 11 active, so the
            // move has not run yet.
            organism.Cycle = 2;
            Assert.Equal(OrganismState.Alive, organism.Act());
            Assert.Equal(20, organism.PositionX);
            Assert.Equal(11, organism.GetActiveGeneIndex());

            // One more cycle runs the move. x becomes 21 and Cycle falls to 1 minus MoveCost, so a
            // move can push the budget below zero.
            organism.Cycle = 1;
            organism.Act();
            Assert.Equal(21, organism.PositionX);
            Assert.Equal(1 - organism.MoveCost, organism.Cycle);
            Assert.Equal(20, organism.PositionY);
        }

        [Fact]
        public void ConsumeEatsOnlyMatchedColoursAndAtCriticalMassLeavesItReadyToSplit()
        {
            Organism organism = Organism(5, 5, CommandGene(10, 0, Command.consume), Enzyme(11, Red), CommandGene(12, 9, Command.setPP));
            Resource[,] grid = Grid(10, 10);
            organism.ResourceTable = grid;

            // The pixel is blue and the only enzyme is red, so nothing is eaten and the pixel
            // stays.
            grid[5, 5].TryAddPixel(Blue, 4, 5, 5);
            organism.Consume();
            Assert.Equal(0, organism.Energy);
            Assert.True(grid[5, 5].Exists);

            grid[5, 5] = new Resource();
            // The red pixel of mass 2 is eaten whole: energy becomes 2 and the cell is empty.
            grid[5, 5].TryAddPixel(Red, 2, 5, 5);
            organism.Consume();
            Assert.Equal(2, organism.Energy);
            Assert.False(grid[5, 5].Exists);
            // Energy 2 is below the critical mass 3 (consume, enzyme, setPP), so the organism
            // stays alive. One more unit brings it to 3, and Act then reports ReadyToSplit.
            Assert.Equal(OrganismState.Alive, organism.Act());

            grid[5, 5].TryAddPixel(Red, 1, 5, 5);
            organism.Consume();
            Assert.Equal(OrganismState.ReadyToSplit, organism.Act());
        }

        [Fact]
        public void SenseReadsTheMassAtAnOffsetAndZeroOutsideOnEmptyCellsOrWithoutAnEnzyme()
        {
            Organism organism = Organism(5, 5, CommandGene(10, 0, Command.sense), Enzyme(11, Red));
            Resource[,] grid = Grid(10, 10);
            grid[8, 2].TryAddPixel(Red, 7, 8, 2);
            grid[2, 8].TryAddPixel(Blue, 7, 2, 8);
            organism.ResourceTable = grid;

            // Offsets above 100 count as negative, so 103 means minus 3. From (5, 5), the offset
            // (3, 103) reaches the red pixel at (8, 2) and reads its mass 7.
            Assert.Equal(7, organism.Sense(3, 103));
            // The offset (103, 3) reaches the blue pixel at (2, 8), which no enzyme matches, so it
            // reads 0.
            Assert.Equal(0, organism.Sense(103, 3));
            Assert.Equal(0, organism.Sense(1, 1));
            // Offsets 5 and 106 land on x 10 and x -1, both outside the 10 by 10 grid, so they
            // read 0.
            Assert.Equal(0, organism.Sense(5, 0));
            Assert.Equal(0, organism.Sense(106, 0));
        }

        [Fact]
        public void MoveTakesOneStepByParityAndKillsNearTheEdge()
        {
            Organism organism = Organism(3, 20, CommandGene(10, 0, Command.move));
            organism.TestTube = new Tube();

            // An even value leaves x at 3. Odd 101 steps x down one to 2, and odd 1 steps y up one
            // to 21.
            organism.Move(2, 0);
            Assert.Equal(3, organism.PositionX);
            organism.Move(101, 1);
            Assert.Equal(2, organism.PositionX);
            Assert.Equal(21, organism.PositionY);
            Assert.Equal(OrganismState.Alive, organism.Act());

            // x 1 is treated as too near the edge, so Act reports Dead where x 2 still lived.
            organism.Move(103, 0);
            Assert.Equal(1, organism.PositionX);
            Assert.Equal(OrganismState.Dead, organism.Act());
        }

        [Fact]
        public void EachActCostsOneLifeAndTheLastReturnsDead()
        {
            Organism organism = Organism(5, 5, CommandGene(10, 0, Command.consume));
            // Two lives: the first Act leaves 1 and Alive, and the second returns Dead.
            organism.LifeTime = 2;

            Assert.Equal(OrganismState.Alive, organism.Act());
            Assert.Equal(1, organism.LifeTime);
            Assert.Equal(OrganismState.Dead, organism.Act());
        }

        [Fact]
        public void ToStringShowsTheStateAndTheInstructionItStandsAt()
        {
            Organism organism = new Organism(20, 20);
            organism.CreateGenome(new IChromosome[]
            {
                new Chromosome { Genes = new IGene[] { CommandGene(10, 1, Command.setGA), CommandGene(11, 1, Command.call) } },
                new Chromosome { Genes = new IGene[] { CommandGene(20, 0, Command.move) } }
            });
            // Over three cycles, setGA runs, then call 1 enters chromosome two at address 20,
            // index 256 + 20. ToString ends with that move gene's text.
            organism.Cycle = 3;
            organism.Act();

            Assert.Equal(256 + 20, organism.GetActiveGeneIndex());
            string text = organism.ToString();
            Assert.Contains("State: Alive", text);
            Assert.EndsWith(Environment.NewLine + "Move right", text);
        }

        [Fact]
        public void InheritAtRateZeroTakesGenerationSpeciesGenesAndEnzymesFromTheParent()
        {
            // At rate 0 the child copies the genes gene by gene, as new instances with equal
            // codons. It also takes generation 3 + 1 and critical mass 3.
            Organism parent = Organism(5, 5, CommandGene(10, 0, Command.consume), Enzyme(11, Red), CommandGene(12, 9, Command.setPP));
            parent.Species = "algae";
            parent.Generation = 3;
            Organism child = new Organism(5, 5);
            child.Inherit(parent, 0);

            Assert.Equal(4, child.Generation);
            Assert.Equal("algae", child.Species);
            Assert.Equal(Codons(parent.Genotype[0]), Codons(child.Genotype[0]));
            Assert.NotSame(parent.Genotype[0][0], child.Genotype[0][0]);
            Assert.Equal(3, child.CriticalMass);
            Assert.Equal(9, SenseColor(child, Red));
        }

        [Fact]
        public void InheritAtRateOneMutatesAndDuplicatesTheChildsGenesOnly()
        {
            // Twenty-four setGA genes at addresses 10 to 33. At rate 1 the child's parameter and
            // command pairs must differ somewhere, while the parent's codons stay exactly as they
            // were.
            Organism parent = Organism(5, 5, Enumerable.Range(0, 24).Select(i => (IGene)CommandGene((byte)(10 + i), 0, Command.setGA)).ToArray());
            List<byte[]> before = Codons(parent.Genotype[0]);
            Organism child = new Organism(5, 5);
            child.Inherit(parent, 1);

            Assert.Equal(before, Codons(parent.Genotype[0]));
            Assert.NotEqual(before.Select(x => (x[1], x[2])), Codons(child.Genotype[0]).Select(x => (x[1], x[2])));
            // Duplication can change the gene count, and critical mass follows the child's own
            // count.
            Assert.Equal(child.Genotype[0].Count, child.CriticalMass);

            // A one-gene chromosome is picked every time and its deletion drawn half of the time.
            Organism single = Organism(5, 5, CommandGene(10, 0, Command.consume));
            // Twenty draws make a deletion very likely, and after each one the single chromosome
            // must still hold a gene.
            for (int i = 0; i < 20; i++)
            {
                child.Inherit(single, 1);
                Assert.NotEmpty(child.Genotype[0]);
            }
        }
    }
}
