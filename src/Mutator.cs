/*
 * Decides for each gene whether it mutates and whether a picked gene is deleted. Mutator makes
 * these choices at random; RiggedMutator follows a fixed pattern.
 */
using Common;
using System;

namespace Bioverse
{
    class Mutator : IMutator
    {
        internal Random Random;
        private int _mutationLimit;

        internal Mutator(float MutationRate)
        {
            this.Random = new Random();
            // A rate of 0.01 gives a limit of 100, so ShouldMutate is true on about 100 of every
            // 10000 draws.
            this._mutationLimit = (int)(MutationRate * 10000F);
        }

        public bool ShouldMutate()
        {
            int res = Random.Next(0, 10000);
            if (res < _mutationLimit)
            {
                return true;
            }
            return false;
        }

        public bool ShouldDelete()
        {
            int res = Random.Next(0, 2);
            if (res == 1) return true;
            else return false;
        }
    }

    class RiggedMutator : IMutator
    {
        private int _counter = 0;
        public bool ShouldDelete()
        {
            return false;
        }

        /// <summary>
        /// True only on the twentieth call, and ShouldDelete never deletes, which makes duplication
        /// repeatable.
        /// </summary>
        public bool ShouldMutate()
        {
            this._counter++;
            if(this._counter == 20)
            {
                return true;
            }
            return false;
        }
    }
}
