namespace Common
{
    /// <summary>
    /// The names of Processor.InstructionSet; null_command stands for a code that no instruction
    /// has.
    /// </summary>
    public enum Command
    {
        setGA,
        setGB,
        setGC,
        setPP,
        setCP,
        @if,
        jumpIf,
        pushByAddress,
        popByAddress,
        push,
        pop,
        invert,
        write,
        add,
        subtract,
        compare,
        move,
        sense,
        getStrCount,
        consume,
        and,
        or,
        call,
        @return,
        pushParam,
        null_command
    }
}
