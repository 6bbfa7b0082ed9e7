/*
 * The grid size, rows and columns, as organisms see it.
 */
namespace Common.Interfaces
{
    public interface ITube
    {
        int Rows { get; }

        int Columns { get; }
    }
}
