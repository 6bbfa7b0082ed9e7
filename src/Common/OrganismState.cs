/*
 * The three outcomes of an organism's Act: alive, ready to split, dead.
 */
namespace Common
{
    public enum OrganismState
    {
        Alive,
        ReadyToSplit,
        Dead
    }
}
