/*
 * Runs a grid-based life simulation. A Rows by Columns resource grid is split into three regions,
 * and a list of organisms lives on it. On each round, every organism gets its cycle budget and
 * acts; it may then split into an offspring or be marked dead. Births and deaths go into locked
 * buffers and are applied only after the round, so the organism list is never changed while it is
 * being enumerated. When an organism dies, its mass goes back to a region as resources. Custom
 * serialization saves the settings and lists, and rebuilds the links between organisms and the
 * tube once loading finishes.
 */
using Common;
using Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;

namespace Bioverse {
    /// <summary>
    /// GetObjectData and the deserialization constructor read and write by the same string keys, so
    /// any field added to one must be added to the other under the same key.
    /// </summary>
    [Serializable]
    public class Tube : ISerializable,IDeserializationCallback,ITube {

        #region Test Tube Info

        /// <summary>
        /// Holds the living population, which the simulate methods enumerate. Changes made during a
        /// round go through _offsprings and _deceaseds instead.
        /// </summary>
        List<IOrganism> _organisms;
        List<IRegion> _regions;
        /// <summary>
        /// Filled by _copyOrganism under _offspringLock and emptied when births are applied.
        /// </summary>
        List<IOrganism> _offsprings;
        List<IOrganism> _deceaseds;
        /// <summary>
        /// Holds one Resource per cell. The same array is handed by reference to every organism and
        /// region, so they all see each other's changes to it.
        /// </summary>
        Resource[,] _resources;

        /// <summary>
        /// Shared by offspring placement, which draws from it only while holding _offspringLock,
        /// because System.Random is not thread-safe.
        /// </summary>
        Random _random;
        object _offspringLock;
        object _deceasedLock;

        int _rows,_columns;
        #endregion


        #region Default Test Tube Settings
        /// <summary>
        /// Initialize copies these defaults into the public settings. After that, only the
        /// properties are read.
        /// </summary>
        const int DEFAULT_ROWS = 40;
        const int DEFAULT_COLUMNS = 40;
        const int DEFAULT_CYCLE = 15;
        const int DEFAULT_SIMULATION_LENGTH = 25;
        const int DEFAULT_NUMBER_OF_RESOURCES = 600;
        const int DEFAULT_BASE_MOVE_COST = 6;
        const int DEFAULT_BASE_LIFE = 1000;
        const byte DEFAULT_BASE_MASS = 5;
        const float DEFAULT_MUTATION_RATE = .0005f;
        const float DEFAULT_MOVE_MULTIPLIER = .05f;
        const float DEFAULT_LIFE_MULTIPLIER = .01f;
        #endregion

        #region Public Properties
      
        /// <summary>
        /// Setting Rows or Columns does not resize the grid. Update rebuilds the grid at the new
        /// size, and the constructors call Initialize after setting both values.
        /// </summary>
        public int Rows { get { return _rows; } set{
                _rows = value;
            }
        }

        public int Columns {
            get { return _columns; }
            set{_columns = value;
            }
        }

        /// <summary>
        /// NumberOfCycles per unit time for organisms (This is how fast the organism can REALLY process)
        /// </summary>
        public int NumberOfCycles { get; set; }

        /// <summary>
        /// Number of resources
        /// </summary>
        public int NumberOfResources { get; set; }

        public int SimulationLength { get; set; }

        public int BaseMoveCost { get; set; }

        public int BaseLife { get; set; }

        public byte BaseMass { get; set; }


        public float LifeMultiplier { get; set; }

        public float MoveMultiplier { get; set; }

        public float MutationRate { get; set; }

        public bool ParalellProcessing { get; set; }

        public bool RegionalSpawn { get; set; }

        /// <summary>
        /// _createDefaultRegions replaces this list with three new regions. It reuses only the
        /// color pools of the list it finds, by index 0 to 2.
        /// </summary>
        public List<IRegion> Regions { get{ return _regions; } set {
                _regions = value;
            } }

        #endregion


        #region Serialization related methods
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The cast to Organism fails for any other IOrganism implementation; the random
            // source and the locks are not saved and are rebuilt on load.
            info.AddValue("_organisms", _organisms.ConvertAll(o => (Organism)o),typeof(List<Organism>));
            info.AddValue("_offsprings", _offsprings.ConvertAll(o => (Organism)o), typeof(List<Organism>));
            info.AddValue("_deceaseds", _deceaseds.ConvertAll(o => (Organism)o), typeof(List<Organism>));
            info.AddValue("_resources", _resources,typeof(Resource[,]));
            info.AddValue("_regions", _regions, typeof(List<IRegion>));
            info.AddValue("NumberOfCycles", NumberOfCycles, typeof(int));
            info.AddValue("NumberOfResources", NumberOfResources, typeof(int));
            info.AddValue("SimulationLength", SimulationLength, typeof(int));
            info.AddValue("BaseMass", BaseMass, typeof(byte));
            info.AddValue("BaseLife", BaseLife, typeof(int));
            info.AddValue("BaseMoveCost", BaseMoveCost, typeof(int));
            info.AddValue("Rows", Rows, typeof(int));
            info.AddValue("Columns", Columns, typeof(int));
            // Saving the ID counter lets IDs keep increasing after a reload instead of restarting
            // at zero.
            info.AddValue("_idCounter",_idCounter, typeof(int));
            info.AddValue("_simulatedOrganisms", _simulatedOrganisms, typeof(float));
            info.AddValue("ParalellProcessing",ParalellProcessing,typeof(bool));
            info.AddValue("RegionalSpawn", RegionalSpawn, typeof(bool));
            info.AddValue("LifeMultiplier", LifeMultiplier, typeof(float));
            info.AddValue("MoveMultiplier", MoveMultiplier, typeof(float));
            info.AddValue("MutationRate", MutationRate, typeof(float));
        }

       /// <summary>
       /// The constructor only stores the saved lists here, untyped. OnDeserialization copies them
       /// into IOrganism lists once the object graph has been fully read.
       /// </summary>
       object _serializedOrganisms;
       object _serializedOffsprings;
       object _serializedDeceaseds;
        /// <summary>
        /// Holds the next ID to hand out. _addOrganism post-increments it, so the first organism
        /// added gets ID 0.
        /// </summary>
        int _idCounter = 0;
        /// <summary>
        /// Counts removed organisms, one per call to _removeOrganism.
        /// </summary>
        float _simulatedOrganisms = 0;
        //Deserialization Constructor
        public Tube(SerializationInfo info,StreamingContext context) {
            // These objects are not saved, so they are created fresh for every loaded tube.
            _random = new Random();
            _offspringLock = new object();
            _deceasedLock = new object();
             _serializedOrganisms = info.GetValue("_organisms", typeof(List<Organism>));
            _serializedOffsprings = info.GetValue("_offsprings", typeof(List<Organism>));
            _serializedDeceaseds = info.GetValue("_deceaseds",typeof(List<Organism>));
            _resources = (Resource[,])info.GetValue("_resources", typeof(Resource[,]));
            _regions = (List<IRegion>)info.GetValue("_regions", typeof(List<IRegion>));
            NumberOfCycles = (int)info.GetValue("NumberOfCycles", typeof(int));
            NumberOfResources = (int)info.GetValue("NumberOfResources", typeof(int));
            SimulationLength = (int)info.GetValue("SimulationLength", typeof(int));
            BaseMass = (byte)info.GetValue("BaseMass", typeof(byte));
            BaseLife = (int)info.GetValue("BaseLife", typeof(int));
            BaseMoveCost = (int)info.GetValue("BaseMoveCost", typeof(int));
            Rows = (int)info.GetValue("Rows", typeof(int));
            Columns = (int)info.GetValue("Columns", typeof(int));
            _idCounter = (int)info.GetValue("_idCounter", typeof(int));
            _simulatedOrganisms = (float)info.GetValue("_simulatedOrganisms", typeof(float));
            ParalellProcessing = (bool)info.GetValue("ParalellProcessing", typeof(bool));
            RegionalSpawn = (bool)info.GetValue("RegionalSpawn", typeof(bool));
            LifeMultiplier = (float)info.GetValue("LifeMultiplier", typeof(float));
            MoveMultiplier = (float)info.GetValue("MoveMultiplier", typeof(float));
            MutationRate = (float)info.GetValue("MutationRate", typeof(float));
        }

        /// <summary>
        /// Runs after the whole graph has loaded. It first rebuilds the three lists, then points
        /// every organism back at this tube and the restored grid, and finally rebuilds the
        /// regions. Because _regions is already non-null at that point, the saved color pools are
        /// reused.
        /// </summary>
        public void OnDeserialization(object sender) {
            _organisms = new List<IOrganism>();
            ((List<Organism>)_serializedOrganisms).ForEach(x=> _organisms.Add(x));

            _offsprings = new List<IOrganism>();
            ((List<Organism>)_serializedOffsprings).ForEach(x => _offsprings.Add(x));

            _deceaseds = new List<IOrganism>();
            ((List<Organism>)_serializedDeceaseds).ForEach(x => _deceaseds.Add(x));

            foreach (var organism in _organisms)
                {
                organism.TestTube = this;
                organism.ResourceTable = _resources;
            }
            foreach (var organism in _deceaseds) {
                organism.TestTube = this;
                organism.ResourceTable = _resources;
            }
            foreach (var organism in _offsprings) {
                organism.TestTube = this;
                organism.ResourceTable = _resources;
            }
            // Regions are rebuilt from Rows and Columns on the restored grid and keep the color
            // pools that were saved.
            _createDefaultRegions();
        }
        #endregion

        /// <summary>
        /// Creates a 40 by 40 tube with every default setting.
        /// </summary>
        public Tube() {
            Rows = DEFAULT_ROWS;
            Columns = DEFAULT_COLUMNS;
            Initialize();
        }

        /// <summary>
        /// Rows and columns are set before Initialize because the grid and the region anchors are
        /// sized from them. Offspring placement calls Next(2, Rows - 3) and Next(2, Columns - 3),
        /// which throws unless both values are above 5.
        /// </summary>
        public Tube(int rows,int columns) {
            Rows = rows;
            Columns = columns;
            Initialize();
        }

       /// <summary>
       /// Simulate the organisms in seriall
       /// </summary>
       /// <param name="o"></param>
        public void Simulate(object o) {
            // Serial order: clear last round's lists, act every organism, then apply births and
            // deaths, so the list is never modified while it is being enumerated. Births are
            // cleared once added, so they are not counted twice.
            _offsprings.Clear();
            _deceaseds.Clear();
            // The argument is ignored.
            foreach (var currentOrganism in _organisms) {
                ProcessOrganism(currentOrganism);
            }
            for (int i = 0; i < _offsprings.Count; i++)
                _addOrganism(_offsprings[i]);
            _offsprings.Clear();
            for (int i = 0; i < _deceaseds.Count; i++)
                _removeOrganism(_deceaseds[i]);
        }

        /// <summary>
        /// Applies the births and deaths buffered by the previous call first, and only then starts
        /// this round through the given ParallelProcessing object. The results of a round therefore
        /// appear on the next call. The cast throws if the argument has any other type.
        /// </summary>
        public void SimulateParallel(object o) {
            var parallel_processing = (ParallelProcessing<IOrganism>)o;
            for (int i = 0; i < _offsprings.Count; i++)
                _addOrganism(_offsprings[i]);
            for (int i = 0; i < _deceaseds.Count; i++)
                _removeOrganism(_deceaseds[i]);
            _offsprings.Clear();
            _deceaseds.Clear();
            // The locks in _copyOrganism and _killOrganism let organisms record births and deaths
            // from concurrent callers during this step.
            parallel_processing.ForEach(_organisms);
        }

        /// <summary>
        /// Calls ImmortalAct on every organism concurrently. No births or deaths are applied here,
        /// and the argument is ignored.
        /// </summary>
        public void SimulateImmortal(object o) {
            Parallel.ForEach(_organisms, (currentOrganism) => {
                currentOrganism.ImmortalAct();
            });
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while the tube changes its own list.
        /// </summary>
        public List<IOrganism> GetOrganisms() {
            return _organisms.ToList();
        }

        /// <summary>
        /// Returns the buffer itself, not a copy. Its contents are cleared and refilled by the next
        /// round.
        /// </summary>
        public List<IOrganism> GetDeceased() {
            return _deceaseds;
        }

        /// <summary>
        /// Keeps only the grid cells whose Exists is true.
        /// </summary>
        public List<IResource> GetResources() {
            return _resources.Where(x => x.Exists).Cast<IResource>().ToList();
        }

        /// <summary>
        /// Goes through the same path as births: the organism is given a fresh ID, this tube, the
        /// grid, BaseLife and a move cost.
        /// </summary>
        public void AddOrganism(IOrganism organism) {
            _addOrganism(organism);
        }

        /// <summary>
        /// Returns summary lines describing the state of the tube
        /// </summary>
        /// <returns></returns>
        public List<string> TubeInfo() {
            // Generation is the highest Generation among living organisms, or 0 when there are
            // none. The genome and mass lines are written only when the population is not empty,
            // because Average throws on an empty sequence.
            List<string> output = new List<string>();

            var generation = _organisms.Count>0?_organisms.Max(x => x.Generation):0;

            output.Add(String.Format("Number of living organisms: {0}",_organisms.Count));
            output.Add(String.Format("# of Generations: {0}",generation));
            if (_organisms.Count>0) {
                output.Add(String.Format("Avarage genomesize: {0}", _getAverageGenomeSize()));
                output.Add(String.Format("Total # of Resources: {0}", _getNumberOfResources()));
            }
            else {
                output.Add("Population died out");
            }
            

            output.Add(String.Format("Total # Organisms simulated: {0}", _simulatedOrganisms));

            return output;
        }

        /// <summary>
        /// Returns List of phentoype codons by strings
        /// </summary>
        /// <param name="organismID"></param>
        /// <returns></returns>
        public string[] GetOrganismPhenotype(int? organismID) {
            // Returns null when no living organism has the ID. That includes a null ID, which
            // never equals an int ID.
            var organism = GetOrganismByID(organismID);

            if (organism == null) return null;
            else {
                var phenotype = organism.PrintPhenotype();
                return phenotype;
            }
        }

        /// <summary>
        /// Walks the list twice, once with Any and once with Where. If several organisms share the
        /// ID, the first one in list order is returned.
        /// </summary>
        public IOrganism GetOrganismByID(int? organismID) {
            if (_organisms.Any(x=>x.ID==organismID))
            return _organisms.Where(x=>x.ID==organismID).First();
            else return null;
        }

        private static Gene[] defaultPixels = new Gene[] {new Gene(20,10,5),new Gene(10,0,10),new Gene(5,15,0),new Gene(15,5,15) };
        /// <summary>
        /// Returns a gene with the values (1, 10, 1), which also appears in every region's default
        /// color pool.
        /// </summary>
        public IGene NewGene() {
            return new Gene(1, 10, 1);
        }


            /// <summary>
            /// Resets the tube to an empty population on a new grid of the given size, and keeps
            /// every other setting. The regions are rebuilt with the same color pools, and
            /// NumberOfResources units are scattered among them.
            /// </summary>
            public void Update(int Rows,int Columns) {
            this.Rows = Rows;
            this.Columns = Columns;
            _organisms = new List<IOrganism>();
            _offsprings = new List<IOrganism>();
            _deceaseds = new List<IOrganism>();
            _resources = new Resource[Rows,Columns];
            _resources.Populate();
            _createDefaultRegions();
            _offspringLock = new object();
            _deceasedLock = new object();
            _random = new Random();
            _generateRandomResources(NumberOfResources);
        }

        /// <summary>
        /// Adds NumberOfCycles to the organism's cycle budget before it acts. If it is ready to
        /// split, it pays the offspring's CriticalMass out of its Energy; for example, Energy 50
        /// and an offspring mass of 20 leave 30. A dead organism is only queued, and any other
        /// state changes nothing here.
        /// </summary>
        public void ProcessOrganism(IOrganism organism) {
            organism.Cycle += NumberOfCycles;
            switch (organism.Act()) {
                case OrganismState.ReadyToSplit:
                    organism.Energy -= _copyOrganism(organism);
                    break;
                case OrganismState.Dead:
                    _killOrganism(organism);
                    break;
            }
        }

        /// <summary>
        /// The steps run in dependency order. The grid must exist before the regions are given it,
        /// and the regions must exist before resources are placed, because placement picks among
        /// them by index. On the first call _regions is null, so the default color pools are used.
        /// </summary>
        private void Initialize() {
            SimulationLength = DEFAULT_SIMULATION_LENGTH;
            NumberOfCycles = DEFAULT_CYCLE;
            NumberOfResources = DEFAULT_NUMBER_OF_RESOURCES;
            LifeMultiplier = DEFAULT_LIFE_MULTIPLIER;
            MoveMultiplier = DEFAULT_MOVE_MULTIPLIER;
            BaseMoveCost = DEFAULT_BASE_MOVE_COST;
            BaseMass = DEFAULT_BASE_MASS;
            BaseLife = DEFAULT_BASE_LIFE;
            MutationRate = DEFAULT_MUTATION_RATE;
            RegionalSpawn = true;
            ParalellProcessing = true;
            _organisms = new List<IOrganism>();
            _offsprings = new List<IOrganism>();
            _deceaseds = new List<IOrganism>();
            _resources = new Resource[Rows,Columns];
            _resources.Populate();
            _createDefaultRegions();
            _offspringLock = new object();
            _deceasedLock = new object();
            _random = new Random();
            _generateRandomResources(NumberOfResources);
        }


        /// <summary>
        /// Always builds exactly three regions, which _addPixel and _getRegion rely on. When a
        /// previous list exists, it must have at least three entries for the pools to be copied.
        /// </summary>
        private void _createDefaultRegions() {


            // Region anchors are derived from the column count; with 40 columns midY is 13 and
            // bottomY is 26.
            var midY = (Columns / 3);
            var bottomY = (midY*2);

            Region r1 = new Region(midY,3,5,10,columns:Rows);
            Region r2 = new Region(bottomY, midY, 5, 10, columns: Rows);
             Region r3 = new Region(Columns - 3, bottomY, 5, 10, columns: Rows);
            r1.Resources = _resources;
            r2.Resources = _resources;
            r3.Resources = _resources;

            if (_regions == null) {
                r1.ColorPool = new Gene[] { new Gene(20, 10, 5), new Gene(1,10,1), new Gene(15,5,15) };
                r2.ColorPool = new Gene[] { new Gene(20, 10, 5), new Gene(1, 10, 1) };
                r3.ColorPool = new Gene[] { new Gene(1, 10, 1) };
            } else {
                r1.ColorPool = _regions[0].ColorPool;
                r2.ColorPool = _regions[1].ColorPool;
                r3.ColorPool = _regions[2].ColorPool;
            }


            _regions = new List<IRegion>();
            _regions.Add(r1);
            _regions.Add(r2);
            _regions.Add(r3);

        }

        /// <summary>
        /// IDs only increase and are never reused. The move cost is truncated to an int; for
        /// example, CriticalMass 40 with MoveMultiplier 0.05 and BaseMoveCost 6 gives 2 + 6 = 8.
        /// </summary>
        private void _addOrganism(IOrganism organism) {
            organism.TestTube = this;
            organism.ID = _idCounter++;
            organism.ResourceTable = _resources;
            organism.LifeTime = BaseLife;
            organism.MoveCost = (int)(organism.CriticalMass * MoveMultiplier + BaseMoveCost);
            _organisms.Add(organism);
        }

        /// <summary>
        /// Returns the dead organism's CriticalMass plus Energy as resources: the quotient becomes
        /// full BaseMass resources, and the remainder is added as one smaller piece. With
        /// RegionalSpawn on, all of it goes into the organism's own region; otherwise each piece
        /// goes into a region chosen at random. A BaseMass of 0 makes DivRem throw.
        /// </summary>
        private void _removeOrganism(IOrganism organism) {
            Random random = new Random();
            int remainder = 0;
            // Mass is returned in BaseMass-sized units; with mass 23 and BaseMass 5 that gives 4
            // resources and a remainder of 3.
            int quotient = Math.DivRem(organism.CriticalMass+organism.Energy,BaseMass,out remainder);
            if (RegionalSpawn)
            {
                var region = _getRegion(organism);
                _generateRandomResources(quotient,region);
                 _addPixel((byte)remainder,random,region);
            }
            else
            {
                _generateRandomResources(quotient);
                _addPixel((byte)remainder, random);
            }
            // Removing is done here and not when the organism is marked dead, so the organism list
            // is not changed while a round enumerates it.
            _organisms.Remove(organism);
            _simulatedOrganisms++;             
        }
        /// <summary>
        /// Creates the offspring, lets it inherit from the parent with MutationRate, and resets the
        /// parent, all under one lock that also guards _random and _offsprings. The returned
        /// CriticalMass is what ProcessOrganism takes from the parent's Energy.
        /// </summary>
        private int _copyOrganism(IOrganism parent) {
            int offspringCost = 0;
            lock (_offspringLock) {
                Organism offspring = null;
                if (RegionalSpawn) {
                    // The x range is 2 to Rows - 4 inclusive; Rows must be above 5 or Next throws.
                    offspring = new Organism(_random.Next(2, Rows - 3), _getRegion(parent).GetRandomY(_random));
                } else {
                    // Without regional spawning, y is drawn from 2 to Columns - 4, so Columns must
                    // also be above 5.
                    offspring = new Organism(_random.Next(2, Rows - 3), _random.Next(2, Columns - 3));
                }
                _offsprings.Add(offspring);
                offspring.Inherit(parent, MutationRate);
                parent.ResetState();
                offspringCost = offspring.CriticalMass;
            }
            return offspringCost;
        }
        /// <summary>
        /// Only records the death; _removeOrganism does the actual removal once births and deaths
        /// are applied.
        /// </summary>
        private void _killOrganism(IOrganism organism) {
            lock (_deceasedLock) {
                _deceaseds.Add(organism);
            }
        }

        /// <summary>
        /// Places numberOfResources units, each of BaseMass and each in one of the three regions
        /// picked at random.
        /// </summary>
        private void _generateRandomResources(int numberOfResources) {
            Random random = new Random();
            for (int i = 0; i < numberOfResources; ++i) {
                _addPixel(BaseMass, random);
            }
        }
        /// <summary>
        /// Places every unit in the given region.
        /// </summary>
        private void _generateRandomResources(int numberOfResources,IRegion region) {
            Random random = new Random();
            for (int i = 0; i < numberOfResources; ++i) {
               region.AddPixel(BaseMass, random);
            }
        }
        /// <summary>
        /// Next(0, 3) returns 0, 1 or 2, so _regions must hold at least three entries.
        /// </summary>
        private void _addPixel(byte mass, Random random) {
            var regionNum = random.Next(0, 3);
            _regions[regionNum].AddPixel(mass,random);
        }
        private void _addPixel(byte mass, Random random,IRegion region) {
          
                region.AddPixel(mass, random);
           
        }
        /// <summary>
        /// Sums the mass held by living organisms, pending offspring and grid cells, where an
        /// organism's mass is CriticalMass plus Energy. For example, two organisms at 30 each, no
        /// offspring and a grid total of 100 give 160, returned as a float.
        /// </summary>
        private float _getNumberOfResources() {
            int orgMass = _organisms.Sum(x => x.CriticalMass+x.Energy);
            int offMass = _offsprings.Sum(x => x.CriticalMass+x.Energy);
            int resMass = _resources.Sum(x => x.Mass);
            int total = orgMass + offMass + resMass;

            return total; 
        }

        /// <summary>
        /// Throws on an empty population, which is why TubeInfo calls this only when organisms
        /// exist.
        /// </summary>
        private double _getAverageGenomeSize() {
            return _organisms.Average(x => x.CriticalMass);
        }
        /// <summary>
        /// Checks the regions in list order and returns the first whose UpperBound is above the
        /// organism's PositionY. An organism past every bound falls into the last region.
        /// </summary>
        private IRegion _getRegion(IOrganism organism) {
            for(int i = 0; i < 3; ++i) {
                if (organism.PositionY < Regions[i].UpperBound) return Regions[i];
            }
            
            return Regions[2];
        }

      
    }
}
