/*
 * One grid cell's resource: its colour, mass and presence, and consumption through a three-level
 * enzyme table.
 */
namespace Common.Interfaces
{
    public interface IResource
    {
        bool Exists { get; }

        byte Red { get; }

        byte Green { get; }

        byte Blue { get; }

        byte Mass { get; }

        int Consume(bool[][][] Enzimes);
    }
}
