/*
 * Two yes-or-no decisions that an implementer supplies: mutate, or delete.
 */
namespace Common
{
    public interface IMutator
    {
        bool ShouldMutate();

        bool ShouldDelete();
    }
}
