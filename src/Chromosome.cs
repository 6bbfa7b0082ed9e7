/*
 * Holds an array of genes and makes deep copies of it.
 */
using Common.Interfaces;

namespace Bioverse
{
    public struct Chromosome : IChromosome
    {
        public IGene[] Genes { get; set; }

        public IChromosome Clone()
        {
            Chromosome clone = new Chromosome();
            clone.Genes = new Gene[this.Genes.Length];
            for (int i = 0; i < this.Genes.Length; i++)
            {
                // Null slots stay null in the copy, and other genes are cloned, so changes to the
                // copy leave this chromosome's genes untouched.
                if (this.Genes[i] != null)
                {
                    clone.Genes[i] = (Gene)this.Genes[i].Clone();
                }
            }
            return clone;
        }
    }
}
