/*
 * Runs one whole simulation from the command line. It builds a tube, places four organisms on its
 * middle row, each with one hand-built chromosome, and runs the tube for SimulationLength rounds.
 * It then prints the tube summary and one surviving organism. Next it writes the tube to a file
 * with BinaryFormatter, reads it back into a new Tube and simulates that copy one more round, so
 * the saved state must hold everything a round needs. _simulate takes the parallel or the
 * sequential path according to the tube's own ParalellProcessing flag.
 */
using Bioverse;
using Common;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Example
{
    /// <summary>
    /// Builds a tube with a few organisms, simulates it, saves and restores it and simulates the
    /// restored tube once more. Arguments: rows, columns and the file to save to.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // A missing argument falls back to a 40 by 40 grid and tube.bin. int.Parse throws on a
            // non-numeric argument.
            int rows = args.Length > 0 ? int.Parse(args[0]) : 40;
            int columns = args.Length > 1 ? int.Parse(args[1]) : 40;
            string file = args.Length > 2 ? args[2] : "tube.bin";

            Tube tube = new Tube(rows, columns);
            for (int i = 1; i <= 4; i++)
            {
                // With 40 columns the organisms sit at columns 8, 16, 24 and 32 of row 20, so
                // i*columns/5 spreads them evenly and never reaches the last column for i up to 4.
                Organism organism = new Organism(rows / 2, i * columns / 5);
                organism.CreateGenome(new IChromosome[] { new Chromosome { Genes = _createGenes() } });
                tube.AddOrganism(organism);
            }
            for (int i = 0; i < tube.SimulationLength; i++)
            {
                _simulate(tube);
            }
            tube.TubeInfo().ForEach(Console.WriteLine);
            // Except compares by reference, so this is the first organism not on the deceased
            // list. If none lives, nothing is printed.
            IOrganism living = tube.GetOrganisms().Except(tube.GetDeceased()).FirstOrDefault();
            if (living != null)
            {
                Console.WriteLine(living);
            }

            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream stream = File.Create(file))
            {
                formatter.Serialize(stream, tube);
            }
            Tube restored;
            using (FileStream stream = File.OpenRead(file))
            {
                restored = (Tube)formatter.Deserialize(stream);
            }
            // The restored copy runs one more round, which shows that the round trip left it
            // runnable.
            _simulate(restored);
            Console.WriteLine("Restored from " + file + ":");
            restored.TubeInfo().ForEach(Console.WriteLine);
        }

        private static void _simulate(Tube tube)
        {
            if (tube.ParalellProcessing)
            {
                // ParallelProcessing wraps the tube's own ProcessOrganism and hands it to
                // Parallel.ForEach over whatever items SimulateParallel gives it.
                tube.SimulateParallel(new ParallelProcessing<IOrganism>(tube.ProcessOrganism));
            }
            else
            {
                tube.Simulate(null);
            }
        }

        /// <summary>
        /// Consume, RegA := 1, move, then back to the first gene (setPP takes the address before
        /// it), and an enzyme gene for each default region colour.
        /// </summary>
        private static IGene[] _createGenes()
        {
            // Each gene is address, parameter, command code, with addresses starting at 10.
            List<IGene> genes = new List<IGene>
            {
                new Gene(10, 0, Processor.GetCommandCode(Command.consume)),
                new Gene(11, 1, Processor.GetCommandCode(Command.setGA)),
                new Gene(12, 0, Processor.GetCommandCode(Command.move)),
                new Gene(13, 9, Processor.GetCommandCode(Command.setPP))
            };
            // Each base-25 colour becomes a base-125 enzyme gene. Its first codon is then
            // overwritten with the next free address: genes.Count is 4, 5 and 6 on the three
            // passes, so the addresses are 14, 15 and 16.
            foreach (Gene color in new Gene[] { new Gene(20, 10, 5), new Gene(1, 10, 1), new Gene(15, 5, 15) })
            {
                IGene enzyme = Base25Converter.Base25ToBase125(color);
                enzyme.Codons[0] = (byte)(10 + genes.Count);
                genes.Add(enzyme);
            }
            return genes.ToArray();
        }
    }
}
