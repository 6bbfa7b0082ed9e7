/*
 * A chromosome is a settable array of genes that can clone itself.
 */
namespace Common.Interfaces
{
    public interface IChromosome
    {
        IGene[] Genes { get; set; }

        IChromosome Clone();
    }
}
