/*
 * An empty marker interface; it declares no members at all.
 */
namespace Common
{
    public interface IProcessor
    {
    }
}
