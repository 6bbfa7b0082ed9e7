/*
 * Models one organism in the simulation: its genes, its position on the resource grid, its energy
 * and its life state. Genes are kept as a genotype of per-chromosome lists, and the Processor
 * compiles them into a phenotype that Act runs through Processor.Process. Genes whose command
 * codon is above 100 switch on entries of a 25x25x25 enzyme table, which Sense checks and Consume
 * passes to the resource. An organism is built with the X,Y constructor. It then needs
 * CreateGenome or Inherit, and a ResourceTable, before it can act, sense or consume. Consume moves
 * it to ReadyToSplit once its energy reaches its gene count.
 */
using Common;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Bioverse
{
    [Serializable]
    public class Organism : Matter, ISerializable, IOrganism
    {
        /// <summary>
        /// Indexed by the three base-25 digits of an enzyme gene; true means resources of that
        /// color can be sensed.
        /// </summary>
        private bool[][][] _enzymes;
        private OrganismState _state;
        /// <summary>
        /// Set only through the write-only ResourceTable property and not serialized, so it must be
        /// assigned again after deserialization before Consume or Sense.
        /// </summary>
        private IResource[,] _resourceTable;
        private InstructionInterpreter _interpreter;
        private Processor _processor;

        public int Cycle { get; set; }

        public string Species { get; set; }

        public int Generation { get; set; }

        public int LifeTime { get; set; }

        public int MoveCost { get; set; }

        public List<IGene>[] Genotype { get; set; }

        /// <summary>
        /// Energy needed to reach ReadyToSplit; it is set to the number of genes whenever a
        /// genotype is built.
        /// </summary>
        public int CriticalMass { get; set; }

        public int Energy { get; set; }

        public IResource[,] ResourceTable { set { _resourceTable = value; } }


        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Fields are stored by name. The resource table, test tube and interpreter are not
            // saved, and the interpreter is rebuilt on load.
            info.AddValue("PhenoType", this._processor.PhenoType, typeof(byte[][][]));
            info.AddValue("Species", this.Species, typeof(string));
            info.AddValue("GenoType", this.Genotype, typeof(List<IGene>[]));
            info.AddValue("Cycle", this.Cycle, typeof(int));
            info.AddValue("PositionX", this.PositionX, typeof(int));
            info.AddValue("PositionY", this.PositionY, typeof(int));
            info.AddValue("ID", this.ID, typeof(int));
            info.AddValue("Generation", this.Generation, typeof(int));
            info.AddValue("CriticalMass", this.CriticalMass, typeof(int));
            info.AddValue("LifeTime", this.LifeTime, typeof(int));
            info.AddValue("MoveCost", this.MoveCost, typeof(int));
            info.AddValue("Energy", this.Energy, typeof(int));
            info.AddValue("_enzymes", this._enzymes, typeof(bool[][][]));
            info.AddValue("_state", this._state, typeof(OrganismState));
        }

        public Organism(SerializationInfo info, StreamingContext context)
        {
            this._processor = new Processor(this);
            this._processor.PhenoType = (byte[][][])info.GetValue("PhenoType", typeof(byte[][][]));
            this.PositionX = (int)info.GetValue("PositionX", typeof(int));
            this.PositionY = (int)info.GetValue("PositionY", typeof(int));
            this.ID = (int)info.GetValue("ID", typeof(int));
            this.Generation = (int)info.GetValue("Generation", typeof(int));
            this.CriticalMass = (int)info.GetValue("CriticalMass", typeof(int));
            this.LifeTime = (int)info.GetValue("LifeTime", typeof(int));
            this.MoveCost = (int)info.GetValue("MoveCost", typeof(int));
            this.Energy = (int)info.GetValue("Energy", typeof(int));
            this.Cycle = (int)info.GetValue("Cycle", typeof(int));
            this.Species = (string)info.GetValue("Species", typeof(string));
            List<IGene>[] genotype = (List<IGene>[])info.GetValue("GenoType", typeof(List<IGene>[]));
            // ToList gives each chromosome a new list instance that holds the same gene objects.
            this.Genotype = Array.ConvertAll(genotype, item => item.ToList());
            this._enzymes = (bool[][][])info.GetValue("_enzymes", typeof(bool[][][]));
            this._state = (OrganismState)info.GetValue("_state", typeof(OrganismState));
            this._interpreter = new InstructionInterpreter(this._processor);
        }

        public Organism(int X, int Y)
        {
            this._processor = new Processor(this);
            PositionX = X;
            PositionY = Y;
            _state = OrganismState.Alive;
            _interpreter = new InstructionInterpreter(_processor);
            // Genotype, phenotype and enzymes are still empty here; CreateGenome or Inherit fills
            // them.
            Energy = 0;
            LifeTime = 100;
            Generation = 0;
        }

        public void CreateGenome(IChromosome[] chromosomes)
        {
            _createGenotype(chromosomes);
            _processor.CreatePhenotype(Genotype);
        }

        public void CreateGenome(List<IGene>[] genotype)
        {
            // The passed lists are used as they are, not copied, so later changes by the caller
            // reach this organism.
            Genotype = genotype;
            // E.g. chromosomes of 10 and 4 genes give a CriticalMass of 14.
            CriticalMass = Genotype.Sum(x => x.Count);
            _createEnzymes();
            _processor.CreatePhenotype(Genotype);
        }

        public int GetActiveGeneIndex()
        {
            byte[] address = _processor.GetCurrentGeneAddress();
            // Flattens chromosome and gene into one number, e.g. address 1,3 gives 259.
            return address[0] * 256 + address[1];
        }

        public override string ToString()
        {
            return "ID: " + ID + Environment.NewLine +
                   "Species: " + Species + Environment.NewLine +
                   "Critical Mass: " + CriticalMass + Environment.NewLine +
                   "Generation: " + Generation + Environment.NewLine +
                   "Energy: " + Energy + Environment.NewLine +
                   "State: " + _state + Environment.NewLine +
                   "Life: " + LifeTime + Environment.NewLine +
                   "Move cost: " + MoveCost + Environment.NewLine +
                   _interpreter.Interpret();
        }

        public void Consume()
        {
            // A dead organism gains nothing; otherwise the resource under it returns the energy
            // gained for this enzyme table.
            if (_state == OrganismState.Dead) return;
            Energy += _resourceTable[PositionX, PositionY].Consume(_enzymes);
            // Energy equal to CriticalMass is enough, e.g. 14 of 14.
            if (Energy >= CriticalMass)
            {
                _state = OrganismState.ReadyToSplit;
            }
        }

        public byte Sense(byte changeX, byte changeY)
        {
            int coordX;
            int coordY;
            // Offsets of 100 or more are negative, with a size of the value minus 100: e.g. 103
            // means -3 and 7 means +7.
            bool negX = changeX / 100 >= 1;
            if (negX) coordX = PositionX - (changeX - 100);
            else coordX = PositionX + changeX;
            bool negY = changeY / 100 >= 1;
            if (negY) coordY = PositionY - (changeY - 100);
            else coordY = PositionY + changeY;
            // Cells outside the table, empty cells and colors missing from the enzyme table all
            // sense as 0; otherwise the cell's mass is returned.
            if (coordX >= 0 && coordY >= 0 && coordX < _resourceTable.GetLength(0) && coordY < _resourceTable.GetLength(1))
            {
                if (!_resourceTable[coordX, coordY].Exists) return 0;
                byte red = _resourceTable[coordX, coordY].Red;
                byte green = _resourceTable[coordX, coordY].Green;
                byte blue = _resourceTable[coordX, coordY].Blue;
                if (_enzymes[red][green][blue]) return _resourceTable[coordX, coordY].Mass;
            }
            return 0;
        }

        public void Move(byte changeX, byte changeY)
        {
            // Only parity counts: an odd offset moves one cell and an even one does not move, e.g.
            // 101 moves -1, while 100 and 4 stay put.
            bool neg = changeX / 100 >= 1;
            if (neg) PositionX -= changeX % 2;
            else PositionX += changeX % 2;
            neg = changeY / 100 >= 1;
            if (neg) PositionY -= changeY % 2;
            else PositionY += changeY % 2;
            // A position below 2 or above size minus 2 kills the organism. X is checked against
            // Rows and Y against Columns, and the new position is kept.
            if (PositionX < 2 || PositionX > TestTube.Rows - 2 || PositionY < 2 || PositionY > TestTube.Columns - 2) _state = OrganismState.Dead;
        }

        public OrganismState Act()
        {
            // LifeTime is decremented before the check, so from 1 the organism reports Dead
            // without a final Process; _state itself is not set to Dead here.
            if (--LifeTime < 1) return OrganismState.Dead;
            else
                _processor.Process();
            return _state;
        }

        public void Inherit(IOrganism parent, float mutationRate)
        {
            this.Generation = parent.Generation + 1;
            this.Species = parent.Species;
            // One new Mutator per inheritance decides both the point mutations here and the
            // duplication below.
            Mutator mutator = new Mutator(mutationRate);
            // The enzyme table starts empty and is filled only from this child's genes, not copied
            // from the parent.
            this._enzymes = Extensions.CreateJaggedArray<bool[][][]>(new int[] { 25, 25, 25 });
            List<IGene>[] genotype = parent.Genotype;
            this.Genotype = new List<IGene>[genotype.Length];
            for (int i = 0; i < genotype.Length; i++)
            {
                this.Genotype[i] = new List<IGene>();
                for (int j = 0; j < genotype[i].Count; j++)
                {
                    // Each gene is cloned before any mutation, so the parent's genotype is not
                    // changed.
                    IGene gene = genotype[i][j].Clone();
                    if (mutator.ShouldMutate())
                    {
                        gene.Mutate(mutator.Random);
                    }
                    this.Genotype[i].Add(gene);
                    // Reads the gene just added, so a mutated command codon decides whether it
                    // becomes an enzyme.
                    if (this.Genotype[i][j].Codons[2] > 100)
                    {
                        Gene Gene25 = Base25Converter.Base125ToBase25(gene);
                        this._enzymes[Gene25.Codons[0]][Gene25.Codons[1]][Gene25.Codons[2]] = true;
                    }
                }
            }
            // Duplication runs after enzymes are set, so cloned or deleted genes do not change the
            // enzyme table.
            this.CriticalMass = Gene.GeneDuplication(this.Genotype, mutator);
            // The phenotype is built from the genotype after duplication and renumbering.
            this._processor.CreatePhenotype(Genotype);
        }

        public void ResetState()
        {
            // Sets the state back to Alive, whatever it was, including Dead.
            _state = OrganismState.Alive;
        }

        public string[] PrintPhenotype()
        {
            List<string> phenotype = new List<string>();
            for (int i = 0; i < _processor.PhenoType.GetLength(0); i++)
            {
                byte[][] CurrentChromosome = this._processor.PhenoType[i];
                for (int j = 0; j < CurrentChromosome.Length; j++)
                {
                    // Addresses restart at 0 on each chromosome, so entries from different
                    // chromosomes can share an address.
                    phenotype.Add("Address: " + j + Environment.NewLine + "Instruction: " + Processor.GetCommandFromCode(CurrentChromosome[j][1]) + ", Param " + CurrentChromosome[j][0]);
                }
            }
            return phenotype.ToArray();
        }

        public void ImmortalAct()
        {
            // Runs the program without spending LifeTime, so aging never ends it.
            this._processor.Process();
        }

        private void _createGenotype(IChromosome[] chromosomes)
        {
            this.CriticalMass = 0;
            List<IGene>[] genotype = new List<IGene>[chromosomes.Length];
            _enzymes = Extensions.CreateJaggedArray<bool[][][]>(new int[] { 25, 25, 25 });
            for (int i = 0; i < chromosomes.Length; i++)
            {
                genotype[i] = new List<IGene>();
                int j = 0;
                IGene gene = chromosomes[i].Genes[j];
                // A chromosome is read until the first null, 256 slots or the end of the array.
                // Genes whose command is 255 are skipped and not counted.
                while (gene != null && j < 256)
                {
                    if (gene.Codons[2] != 255)
                    {
                        // Genes are added by reference, not cloned, so the genotype shares gene
                        // objects with the given chromosomes.
                        genotype[i].Add(gene);
                        CriticalMass++;
                        // Same enzyme rule as Inherit: a command codon above 100 marks the gene's
                        // base-25 digits.
                        if (gene.Codons[2] > 100)
                        {
                            Gene Gene25 = Base25Converter.Base125ToBase25(gene);
                            _enzymes[Gene25.Codons[0]][Gene25.Codons[1]][Gene25.Codons[2]] = true;
                        }
                    }
                    j++;
                    gene = j < chromosomes[i].Genes.Length ? chromosomes[i].Genes[j] : null;

                }
            }
            Genotype = genotype;
        }

        private void _createEnzymes()
        {
            // Rebuilds the table from scratch, so enzymes from an earlier genotype do not carry
            // over.
            _enzymes = Extensions.CreateJaggedArray<bool[][][]>(new int[] { 25, 25, 25 });
            for (int i = 0; i < this.Genotype.Length; i++)
                foreach (Gene gene in Genotype[i])
                {
                    if (gene.Codons[2] > 100)
                    {
                        Gene Gene25 = Base25Converter.Base125ToBase25(gene);
                        _enzymes[Gene25.Codons[0]][Gene25.Codons[1]][Gene25.Codons[2]] = true;
                    }
                }
        }
    }
}
