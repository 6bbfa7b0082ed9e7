/*
 * Scatters coloured resource pixels over the cells of a range of rows and keeps the per-cell
 * resource that those pixels accumulate into. Region turns a dead organism's mass into pixels
 * through RecycleResources and _generateResources, which call AddPixel until a randomly chosen
 * cell accepts each pixel. Resource adds incoming mass to its cell and gives all of it up to a
 * consumer whose enzyme table matches the cell's colour. ColorPool and Resources have to be
 * assigned before AddPixel runs.
 */
using System;

namespace Bioverse
{
    [Serializable]
    public class Region : System.Runtime.Serialization.ISerializable, Common.Interfaces.IRegion
    {
        /// <summary>
        /// Pixels go to rows from _lowerBound up to, but not including, _upperBound.
        /// </summary>
        int _upperBound;
        int _lowerBound;
        int _columns;

        /// <summary>
        /// Cached by the ColorPool setter for random colour picks.
        /// </summary>
        int _colorPoolLength;
        /// <summary>
        /// Range for the mass of every pixel _generateResources makes except the last.
        /// </summary>
        int _mininumMass;
        int _maximumMass;

        Common.Interfaces.IGene[] _colorPool;
        /// <summary>
        /// Indexed as column then row; it has only a setter, so the owner must supply it before
        /// AddPixel.
        /// </summary>
        [Unserializable]
        Resource[,] _resources;

        public Resource[,] Resources { set { this._resources = value; } }

        public Common.Interfaces.IGene[] ColorPool
        {
            get
            {
                return this._colorPool;
            }

            set
            {
                this._colorPool = value;
                // Reads the length at once, so assigning null throws here.
                this._colorPoolLength = this._colorPool.Length;
            }
        }

        public int UpperBound
        {
            get
            {
                return this._upperBound;
            }

            set
            {
                this._upperBound = value;
            }
        }

        public int LowerBound
        {
            get
            {
                return this._lowerBound;
            }

            set
            {
                this._lowerBound = value;
            }
        }

        public int Columns
        {
            get
            {
                return this._columns;
            }

            set
            {
                this._columns = value;
            }
        }

        /// <summary>
        /// Adds the resource to the environment. (Usually because an organism died!)
        /// </summary>
        /// <param name="deceased">The organism whose body mass is recycled.</param>
        internal void RecycleResources(Organism deceased)
        {
            // All of the organism's CriticalMass plus Energy goes back into the region as pixels.
            int BodyMass = deceased.CriticalMass + deceased.Energy;

            this._generateResources(BodyMass);
        }

        /// <summary>
        /// Adds a pixel to the environment. (Usually because an organism died!)
        /// </summary>
        /// <param name="mass">The mass of the pixel.</param>
        /// <param name="random">The random.</param>
        public void AddPixel(byte mass, System.Random random)
        {
            int PixelPositionColumn;
            int PixelPositionRow;
            bool PixelWasAdded = false;
            // One colour is drawn per call, so every retry places the same colour.
            Common.Interfaces.IGene PixelColor
                = this._colorPool[random.Next(0, this._colorPoolLength)];

            // Retries until a cell accepts; a cell refuses only when its mass plus the new mass
            // would exceed 255.
            while (!PixelWasAdded)
            {
                // the x range prevents systems from spawning too close to borders.
                // as living entities occupy more than 4 spaces,
                // we shall start by 2 and reduce by 3 so living entities don't touch the borders.
                PixelPositionColumn = random.Next(2, this._columns - 3);
                PixelPositionRow = random.Next(this._lowerBound, this._upperBound);

                PixelWasAdded = this._resources[
                    PixelPositionColumn,
                    PixelPositionRow].TryAddPixel(
                                        PixelColor,
                                        mass,
                                        PixelPositionColumn,
                                        PixelPositionRow);
            }
        }

        /// <summary>
        /// While more than the maximum remains, it adds a pixel with mass in [minimum, maximum),
        /// then one final pixel takes the rest. With minimum 5, maximum 20 and mass 50, draws of
        /// 12, 17 and 6 leave 15 for the last pixel.
        /// </summary>
        private void _generateResources(int numberOfResources)
        {
            System.Random random = new System.Random();
            int missingMass = numberOfResources;

            while (missingMass > this._maximumMass)
            {
                byte addedMass = (byte)random.Next(this._mininumMass, this._maximumMass);
                missingMass -= addedMass;
                this.AddPixel(addedMass, random);
            }

            this.AddPixel((byte)missingMass, random);
        }

        /// <summary>
        /// Serialization is handed to a shared helper, as is the deserializing constructor below.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            Common.Extensions.GetObjectData<Region>(this, info);
        }

        /// <summary>
        /// Gets a random number between LowerBound and UpperBound.
        /// </summary>
        /// <returns>The random number.</returns>
        public int GetRandomY(System.Random random)
        {
            // The upper bound is exclusive, as with Random.Next.
            return random.Next(this.LowerBound, this.UpperBound);
        }

        public Region(System.Runtime.Serialization.SerializationInfo info
            , System.Runtime.Serialization.StreamingContext context)
        {
            Common.Extensions.DeserializeObjectData<Region>(this, info);
        }

        /// <summary>
        /// Leaves the colour pool and the resource grid unset.
        /// </summary>
        public Region(int upperBound, int lowerBound, int minimumMass, int maximumMass, int columns)
        {
            this._upperBound = upperBound;
            this._lowerBound = lowerBound;
            this._mininumMass = minimumMass;
            this._maximumMass = maximumMass;
            this._columns = columns;
        }
    }

    [Serializable]
    public class Resource : Matter, Common.Interfaces.IResource
    {
        /// <summary>
        /// _exists tells whether the cell holds consumable mass; _resourceLock serializes Consume
        /// calls.
        /// </summary>
        bool _exists;
        object _resourceLock;

        byte _red;
        byte _green;
        byte _blue;
        byte _mass;

        public bool Exists { get{return this._exists;} }

        public byte Red { get{return this._red;} }
        public byte Green { get{return this._green;} }
        public byte Blue { get{return this._blue;} }
        public byte Mass { get{return this._mass;} }

        /// <summary>
        /// Under the lock, gives all of the cell's mass to a caller whose enzyme table is true at
        /// this colour's red, green and blue indices, then empties the cell. Any other caller, and
        /// any caller of an empty cell, gets 0.
        /// </summary>
        public int Consume(bool[][][] Enzimes)
        {
            lock (this._resourceLock)
            {
                if (!this._exists)
                    return 0;
                else
                {
                    if (Enzimes[_red][_green][_blue])
                    {
                        this._exists = false;
                        byte ConsumedMass = this._mass;
                        this._mass = 0;
                        return ConsumedMass;
                    }
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// A new cell is empty with mass 0.
        /// </summary>
        public Resource()
        {
            this._resourceLock = new object();
            this._exists = false;
        }

        /// <summary>
        /// Adds mass to the cell and returns false when the byte sum wraps: 200 plus 100 gives 44,
        /// which is less than 200, so the pixel is refused.
        /// </summary>
        public bool TryAddPixel(
                    Common.Interfaces.IGene PixelColor, byte NewMass, int X, int Y)
        {
            byte PotentialNewMass = (byte)(this._mass + NewMass);
            if (PotentialNewMass < this._mass)
                return false;
            else
            {
                // The pixel's first three codons become red, green and blue, replacing any earlier
                // colour even though the mass accumulates.
                this._red = PixelColor.Codons[0];
                this._green = PixelColor.Codons[1];
                this._blue = PixelColor.Codons[2];
                this._mass = PotentialNewMass;
                this._exists = true;
                this.PositionX = X;
                this.PositionY = Y;
                return true;
            }
        }
    }
}
