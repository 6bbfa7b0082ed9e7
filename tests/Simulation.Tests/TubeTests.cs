/*
 * Checks Tube from the outside. New tubes fill the grid with resources coloured from the regions'
 * pools. Simulate and SimulateParallel split fed organisms and return the mass of the dead to the
 * grid, and children are born inside the grid. SimulateImmortal does not age organisms, organisms
 * are found by ID, Update rebuilds the tube, and a BinaryFormatter round trip keeps the state and
 * simulates on. Mass adds up each organism's critical mass and energy plus the grid mass, and
 * several tests compare it with the Total # of Resources line to show that a round keeps mass
 * constant.
 */
using Bioverse;
using Common;
using Common.Interfaces;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using static Simulation.Tests.Genomes;

namespace Simulation.Tests
{
    public class TubeTests
    {
        [Fact]
        public void NewTubesSpreadTheirResourcesInTheRegionsColours()
        {
            foreach (Tube tube in new[] { new Tube(), new Tube(30, 50) })
            {
                IGene[] pool = tube.Regions.SelectMany(x => x.ColorPool).ToArray();
                // The total grid mass equals NumberOfResources times BaseMass, and each resource's
                // red, green and blue match some gene in a region pool.
                Assert.Equal(tube.NumberOfResources * tube.BaseMass, tube.GetResources().Sum(x => x.Mass));
                Assert.All(tube.GetResources(), x => Assert.True(x.Exists && pool.Any(c => c.Codons.SequenceEqual(new[] { x.Red, x.Green, x.Blue }))));
                // No organisms were added, so TubeInfo already says the population died out.
                Assert.Contains("Population died out", tube.TubeInfo());
            }
        }

        /// <summary>
        /// A tube without mutation holding a parent that splits and an organism that dies.
        /// </summary>
        private static Tube _tubeWithParentAndDying(out Organism parent, out Organism dying)
        {
            // MutationRate 0 makes the child an exact copy of the two-gene Splitter. The parent's
            // energy 20 pays for the split, and LifeTime 1 makes the second organism die on its
            // first Act.
            Tube tube = new Tube { MutationRate = 0 };
            parent = Splitter(10, 10);
            dying = Splitter(20, 20);
            tube.AddOrganism(parent);
            tube.AddOrganism(dying);
            parent.Energy = 20;
            dying.LifeTime = 1;
            return tube;
        }

        [Fact]
        public void SimulateSplitsTheFedAndGivesAllOfTheDeadsMassBack()
        {
            Tube tube = _tubeWithParentAndDying(out Organism parent, out Organism dying);
            // Energy 1298 plus the dying organism's critical mass 2 gives the 1300 the grid gains.
            dying.Energy = 1298;
            int total = Mass(tube);
            int grid = tube.GetResources().Sum(x => x.Mass);

            tube.Simulate(null);

            Assert.Equal(new IOrganism[] { dying }, tube.GetDeceased());
            IOrganism child = tube.GetOrganisms().Single(x => x != parent);
            Assert.Equal(1, child.Generation);
            Assert.Equal(2, child.CriticalMass);
            // The parent's energy drops from 20 to 18, which is the child's critical mass 2.
            Assert.Equal(18, parent.Energy);
            Assert.Equal(grid + 1300, tube.GetResources().Sum(x => x.Mass));
            // Both living organisms have two genes, so the average is 2.
            Assert.Equal("2", Info(tube, "Avarage genomesize: "));
            // The round moved mass between organisms and grid without changing the total.
            Assert.Equal(total.ToString(), Info(tube, "Total # of Resources: "));
        }

        [Theory]
        [InlineData(20, 60, true)]
        [InlineData(20, 60, false)]
        [InlineData(60, 20, false)]
        public void ChildrenAreBornInsideTheGrid(int rows, int columns, bool regionalSpawn)
        {
            // The three cases cover wide and tall grids, and regional spawning on and off.
            Tube tube = new Tube(rows, columns) { RegionalSpawn = regionalSpawn, MutationRate = 0 };
            Organism parent = Splitter(10, 10);
            tube.AddOrganism(parent);
            parent.Energy = 100;

            for (int i = 0; i < 20; i++)
            {
                tube.Simulate(null);
            }

            // Twenty rounds leave 21 organisms, so there is exactly one birth per round. X is
            // checked against rows and Y against columns.
            Assert.Equal(21, tube.GetOrganisms().Count);
            Assert.All(tube.GetOrganisms(), x => Assert.True(x.PositionX < rows && x.PositionY < columns));
        }

        [Fact]
        public void SimulateParallelAppliesBirthsAndDeathsOnTheNextCall()
        {
            Tube tube = _tubeWithParentAndDying(out Organism parent, out Organism dying);
            int total = Mass(tube);
            ParallelProcessing<IOrganism> parallel = new ParallelProcessing<IOrganism>(tube.ProcessOrganism);

            // The first parallel call leaves the list unchanged, yet the dying organism is already
            // on the deceased list and the mass is unchanged.
            tube.SimulateParallel(parallel);
            Assert.Equal(new IOrganism[] { parent, dying }, tube.GetOrganisms());
            Assert.Equal(new IOrganism[] { dying }, tube.GetDeceased());
            Assert.Equal(total.ToString(), Info(tube, "Total # of Resources: "));

            // The second call applies the birth. The parent stays first and the child has
            // generation 1.
            tube.SimulateParallel(parallel);
            Assert.Equal(parent, tube.GetOrganisms()[0]);
            Assert.Equal(1, tube.GetOrganisms().Single(x => x != parent).Generation);
            Assert.Equal(total.ToString(), Info(tube, "Total # of Resources: "));
        }

        [Fact]
        public void SimulateImmortalRunsGivenCyclesWithoutAgeing()
        {
            Tube tube = new Tube();
            Organism organism = Organism(20, 20, CommandGene(10, 1, Command.setGA), CommandGene(11, 0, Command.move), CommandGene(12, 9, Command.setPP));
            tube.AddOrganism(organism);
            // The cycles cover setGA and move plus the move's cost. After the run x is 21 while
            // LifeTime still equals BaseLife.
            organism.Cycle = 2 + organism.MoveCost;

            tube.SimulateImmortal(null);

            Assert.Equal(21, organism.PositionX);
            Assert.Equal(tube.BaseLife, organism.LifeTime);
        }

        [Fact]
        public void OrganismsAreFoundByIDAndNullOrAnUnknownIDGivesNull()
        {
            Tube tube = new Tube();
            Organism first = Splitter(10, 10);
            Organism second = Splitter(12, 12);
            tube.AddOrganism(first);
            tube.AddOrganism(second);

            // Organisms come back in the order they were added. A null ID or an unknown one
            // (second.ID + 1) gives null.
            Assert.Equal(new IOrganism[] { first, second }, tube.GetOrganisms());
            Assert.Same(second, tube.GetOrganismByID(second.ID));
            Assert.Equal(second.PrintPhenotype(), tube.GetOrganismPhenotype(second.ID));
            Assert.Null(tube.GetOrganismByID(null));
            Assert.Null(tube.GetOrganismPhenotype(second.ID + 1));
        }

        [Fact]
        public void UpdateRebuildsTheTubeWithTheRegionsPools()
        {
            Tube tube = new Tube();
            tube.AddOrganism(Splitter(10, 10));
            foreach (IRegion region in tube.Regions)
            {
                // Every region's pool is replaced by the single colour 7, 7, 7.
                region.ColorPool = new IGene[] { new Gene(7, 7, 7) };
            }

            // Update to 30 by 50 removes the organisms and spreads the resources again, in 7, 7, 7
            // only. NewGene still gives 1, 10, 1 after the pools are replaced.
            tube.Update(30, 50);

            Assert.Equal(new[] { 30, 50 }, new[] { tube.Rows, tube.Columns });
            Assert.Empty(tube.GetOrganisms());
            Assert.Equal(tube.NumberOfResources * tube.BaseMass, tube.GetResources().Sum(x => x.Mass));
            Assert.All(tube.GetResources(), x => Assert.Equal(new byte[] { 7, 7, 7 }, new[] { x.Red, x.Green, x.Blue }));
            Assert.Equal(new byte[] { 1, 10, 1 }, tube.NewGene().Codons);
        }

        [Fact]
        public void SaveAndRestoreKeepsTheTubeAndItsRegionsAndSimulatesOn()
        {
            // NumberOfCycles and region 1's replaced pool are set so that the restore can be
            // checked for both.
            Tube tube = new Tube { NumberOfCycles = 20, MutationRate = 0 };
            Organism parent = Splitter(10, 10);
            tube.AddOrganism(parent);
            parent.Energy = 20;
            tube.Regions[1].ColorPool = new IGene[] { new Gene(7, 7, 7) };
            tube.Simulate(null);

            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, tube);
            // The stream is rewound to 0 before reading, or Deserialize would start at its end.
            stream.Position = 0;
            Tube restored = (Tube)formatter.Deserialize(stream);

            Assert.Equal(20, restored.NumberOfCycles);
            Assert.Equal(tube.TubeInfo(), restored.TubeInfo());
            Assert.Equal(tube.GetOrganisms().Select(x => x.ToString()), restored.GetOrganisms().Select(x => x.ToString()));
            Assert.Equal(tube.GetResources().Select(x => (x.Red, x.Green, x.Blue, x.Mass)), restored.GetResources().Select(x => (x.Red, x.Green, x.Blue, x.Mass)));
            Assert.Equal(new byte[] { 7, 7, 7 }, restored.Regions[1].ColorPool.Single().Codons);

            restored.AddOrganism(Splitter(12, 12));
            // ID 2 follows the two restored organisms, so ID numbering carries over the round trip
            // rather than restarting.
            Assert.Equal(2, restored.GetOrganisms().Last().ID);
            // The restored child dies this round, yet the count ends at three and the total mass
            // is unchanged.
            restored.GetOrganisms()[1].LifeTime = 1;
            int total = Mass(restored);
            restored.Simulate(null);
            Assert.Equal(3, restored.GetOrganisms().Count);
            Assert.Equal(total.ToString(), Info(restored, "Total # of Resources: "));
        }
    }
}
