/*
 * Runs a small byte-code machine for an organism. The genotype is expanded into a phenotype of
 * chromosomes, each holding 256 genes of two bytes, and Process executes one gene at a time.
 * Chromosome 0 doubles as the register file: genes 0 to 5 hold registers A, B and C, the program
 * pointer, the chromosome pointer and the stack pointer in their first byte. An evaluation stack
 * lives in the second byte of the genes the stack pointer walks over. The constructor binds each
 * command to a handler in an opcode-indexed array, and Process and _continue recurse into each
 * other, spending the host's cycles. CreatePhenotype or CreateBlankPhenotype must run before any
 * instruction, since every handler dereferences the phenotype.
 */
using Common;
using Common.Interfaces;
using System;
using System.Linq;

namespace Bioverse
{
    public class Processor : Common.IProcessor
    {
        #region Constants

        /// <summary>
        /// Hands out the phenotype array itself rather than a copy, so a caller who changes its
        /// contents changes the state every handler reads.
        /// </summary>
        public byte[][][] PhenoType { get { return _phenoType; } set { _phenoType = value; } }

        public const byte BASE_CHROMOSOME = 0;
        /// <summary>
        /// Gene indices in chromosome 0 that act as registers; each register's value sits in codon
        /// ADDRESS_CODON of its gene.
        /// </summary>
        public const byte REGA = 0;
        public const byte REGB = 1;
        public const byte REGC = 2;
        public const byte PROGRAM_POINTER = 3;
        public const byte CHROMOSOME_POINTER = 4;
        public const byte STACK_POINTER = 5;
        /// <summary>
        /// Codon positions inside a phenotype gene: 0 carries the data operand and 1 the opcode.
        /// The stack reuses position 1, so a stack entry in chromosome 0 occupies the same byte
        /// Process reads as that gene's opcode.
        /// </summary>
        public const byte PHENOTYPE_DATA_CODON = 0;
        public const byte PHENOTYPE_INSTRUCTION_CODON = 1;
        public const byte PHENOTYPE_STACK_CODON = 1;
        /// <summary>
        /// Opcode given to padding genes; like CONST_CODE it is not below the instruction count, so
        /// Process charges one cycle and dispatches nothing.
        /// </summary>
        public const byte DEFAULT_INSTRUCTION_CODE = 255;
        public const byte CONST_CODE = 99;
        public const byte MOVE_CODE = 16;
        public const byte NO_OPERATION = 0;
        /// <summary>
        /// Results that _compare writes and that GetBooleanOperatorFromCode turns back into text.
        /// </summary>
        public const byte EQUAL_BYTE = 0;
        public const byte GREATER_BYTE = 1;
        public const byte LESSER_BYTE = 2;
        /// <summary>
        /// Codon positions inside a genotype gene: 0 is its address, 1 its data and 2 its opcode.
        /// CreatePhenotype maps 1 and 2 onto phenotype positions 0 and 1.
        /// </summary>
        public const byte ADDRESS_CODON = 0;
        public const byte GENOTYPE_DATA_CODON = 1;
        public const byte GENOTYPE_INSTRUCTION_CODON = 2;
        public const byte GENOTYPE_STACK_CODON = 2;
        /// <summary>
        /// Values _if leaves on the stack; _jumpIf tests for FALSE.
        /// </summary>
        public const byte TRUE = 1;
        public const byte FALSE = 0;
        /// <summary>
        /// Addresses below this value name registers and always resolve to chromosome 0 in _write,
        /// _pushByAddress and _popByAddress, while higher addresses resolve to the current
        /// chromosome.
        /// </summary>
        public const byte STARTING_ADDRESS = 5;

        /// <summary>
        /// Lets code that knows only the ByteConstants enum look up the same byte values as the
        /// constants above.
        /// </summary>
        public static System.Collections.Generic.Dictionary<
                    ByteConstants, byte
                > Constants = new System.Collections.Generic.Dictionary<ByteConstants, byte>()
                {
                    {ByteConstants.BASE_CHROMOSOME, BASE_CHROMOSOME },
                    {ByteConstants.REGA, REGA },
                    {ByteConstants.REGB, REGB },
                    {ByteConstants.REGC, REGC },
                    {ByteConstants.PROGRAM_POINTER, PROGRAM_POINTER },
                    {ByteConstants.CHROMOSOME_POINTER, CHROMOSOME_POINTER },
                    {ByteConstants.STACK_POINTER, STACK_POINTER },
                    {ByteConstants.PHENOTYPE_DATA_CODON, PHENOTYPE_DATA_CODON },
                    {ByteConstants.PHENOTYPE_INSTRUCTION_CODON, PHENOTYPE_INSTRUCTION_CODON },
                    {ByteConstants.PHENOTYPE_STACK_CODON, PHENOTYPE_STACK_CODON },
                    {ByteConstants.DEFAULT_INSTRUCTION_CODE, DEFAULT_INSTRUCTION_CODE },
                    {ByteConstants.CONST_CODE, CONST_CODE },
                    {ByteConstants.MOVE_CODE, MOVE_CODE },
                    {ByteConstants.NO_OPERATION, NO_OPERATION },
                    {ByteConstants.EQUAL_BYTE, EQUAL_BYTE },
                    {ByteConstants.GREATER_BYTE, GREATER_BYTE },
                    {ByteConstants.LESSER_BYTE, LESSER_BYTE },
                    {ByteConstants.ADDRESS_CODON, ADDRESS_CODON },
                    {ByteConstants.GENOTYPE_DATA_CODON, GENOTYPE_DATA_CODON },
                    {ByteConstants.GENOTYPE_INSTRUCTION_CODON, GENOTYPE_INSTRUCTION_CODON },
                    {ByteConstants.GENOTYPE_STACK_CODON, GENOTYPE_STACK_CODON },
                    {ByteConstants.TRUE, TRUE },
                    {ByteConstants.FALSE, FALSE },
                    {ByteConstants.STARTING_ADDRESS, STARTING_ADDRESS }
                };
        #endregion

        /// <summary>
        /// Maps each command to its opcode. The codes run from 0 to 24 without gaps, so ordering by
        /// code yields an array whose index equals the opcode, and Count is the first opcode
        /// Process will not dispatch.
        /// </summary>
        private static System.Collections.Generic.SortedList<Common.Command, Instruction> InstructionSet =
            new System.Collections.Generic.SortedList<Common.Command, Instruction>()
            {
                { Common.Command.write, new Instruction(12) },
                { Common.Command.invert, new Instruction(11) },
                { Common.Command.add, new Instruction(13) },
                { Common.Command.subtract, new Instruction(14) },
                { Common.Command.compare, new Instruction(15) },
                { Common.Command.and, new Instruction(20) },
                { Common.Command.or, new Instruction(21) },
                { Common.Command.@if, new Instruction(5) },
                { Common.Command.jumpIf, new Instruction(6) },
                { Common.Command.pushByAddress, new Instruction(7) },
                { Common.Command.popByAddress, new Instruction(8) },
                { Common.Command.push, new Instruction(9) },
                { Common.Command.pushParam, new Instruction(24) },
                { Common.Command.pop, new Instruction(10) },
                { Common.Command.setGA, new Instruction(0) },
                { Common.Command.setGB, new Instruction(1) },
                { Common.Command.setGC, new Instruction(2) },
                { Common.Command.setPP, new Instruction(3) },
                { Common.Command.setCP, new Instruction(4) },
                { Common.Command.move, new Instruction(16) },
                { Common.Command.sense, new Instruction(17) },
                { Common.Command.getStrCount, new Instruction(18) },
                { Common.Command.consume, new Instruction(19) },
                { Common.Command.call, new Instruction(22) },
                { Common.Command.@return, new Instruction(23) }
            };

        /// <summary>
        /// Indexed as chromosome, gene, codon; replaced as a whole by CreatePhenotype or
        /// CreateBlankPhenotype.
        /// </summary>
        private byte[][][] _phenoType;
        /// <summary>
        /// Handlers in opcode order, built once by the constructor.
        /// </summary>
        private Action<byte>[] _instructions;
        /// <summary>
        /// Supplies cycles, move cost and position, and performs Move, Sense and Consume for the
        /// machine.
        /// </summary>
        private Common.IOrganism _host;

        #region Instructions
        /// <summary>
        /// Advances the program pointer in place and, unless it has passed 254, runs the next
        /// instruction. The byte increment wraps, so 254 becomes 255 and ends the run by setting
        /// LifeTime to 1, while a pointer at 255 becomes 0 and keeps running.
        /// </summary>
        private void _continue()
        {
            if (++_phenoType
                [BASE_CHROMOSOME]
                [PROGRAM_POINTER][ADDRESS_CODON] > 254)
            {
                _host.LifeTime = 1;
            }
            else
                Process();
        }

        /// <summary>
        /// Flips only the lowest bit of the top entry without popping, so 0 and 1 swap but 2
        /// becomes 3.
        /// </summary>
        private void _invert(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON] ^= 1;
        }

        /// <summary>
        /// Pops a value and, beneath it, an address, then stores the value in the first codon of
        /// that gene. With 7 below a top of 42, gene 7 receives 42.
        /// </summary>
        private void _write(byte dummyParam)
        {
            byte addressToWrite = this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON];

            // Addresses 0 to 4 are registers, so this branch can set the program or chromosome
            // pointer directly.
            if (addressToWrite < STARTING_ADDRESS)
            {
                this._phenoType[BASE_CHROMOSOME][addressToWrite][ADDRESS_CODON]
                    = this._phenoType[
                        BASE_CHROMOSOME
                    ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON];
                // Drops both operands at once.
                this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON] -= 2;
            }
            else
            {
                // A chromosome pointer past the last chromosome falls back to chromosome 0 here.
                this._phenoType[
                        this._safeChromosomePointer()
                        ][addressToWrite][ADDRESS_CODON]
                    = this._phenoType[
                        BASE_CHROMOSOME
                        ][
                            this._safeStackCodonPointer(-1)
                    ][PHENOTYPE_STACK_CODON];
                this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON] -= 2;
            }
        }

        /// <summary>
        /// Replaces the second entry with second plus top and pops one, leaving the sum on top;
        /// byte arithmetic wraps, so 200 plus 100 leaves 44.
        /// </summary>
        private void _add(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON] +=
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][this._safeStackCodonPointer(-1)]
                        [PHENOTYPE_STACK_CODON];
            this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON] -= 1;
        }

        /// <summary>
        /// Second minus top, wrapping below zero, so 3 minus 5 leaves 254; pops one.
        /// </summary>
        private void _subtract(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON] -=
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][this._safeStackCodonPointer(-1)]
                        [PHENOTYPE_STACK_CODON];
            this._phenoType[
                            BASE_CHROMOSOME
                        ][STACK_POINTER][ADDRESS_CODON] -= 1;
        }

        /// <summary>
        /// Logical, not bitwise: any nonzero byte counts as true and the result is 0 or 1, so 2 and
        /// 4 gives 1. Pops one.
        /// </summary>
        private void _and(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON] =
                Convert.ToByte(
                    Convert.ToBoolean(this._phenoType[
                        BASE_CHROMOSOME
                    ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON])
                    && Convert.ToBoolean(this._phenoType[
                        BASE_CHROMOSOME
                    ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON]));
            this._phenoType[
                            BASE_CHROMOSOME
                        ][STACK_POINTER][ADDRESS_CODON] -= 1;
        }

        /// <summary>
        /// Logical or of the two entries, again as 0 or 1, so 0 or 9 gives 1; pops one.
        /// </summary>
        private void _or(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON] =
                Convert.ToByte(
                    Convert.ToBoolean(
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON])
                    || Convert.ToBoolean(
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON]));
            this._phenoType[
                            BASE_CHROMOSOME
                        ][STACK_POINTER][ADDRESS_CODON] -= 1;
        }

        /// <summary>
        /// Compares the second entry with the top, stores GREATER_BYTE, LESSER_BYTE or EQUAL_BYTE
        /// in the second slot and pops one. Second 5 with top 3 leaves 1.
        /// </summary>
        private void _compare(byte dummyParam)
        {
            byte op1 = this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-2)][PHENOTYPE_STACK_CODON];
            byte op2 = this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON];
            if (op1 > op2)
                this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-2)]
                    [PHENOTYPE_STACK_CODON] = GREATER_BYTE;
            else if (op1 < op2)
                this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-2)]
                    [PHENOTYPE_STACK_CODON] = LESSER_BYTE;
            else
                this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-2)]
                    [PHENOTYPE_STACK_CODON] = EQUAL_BYTE;
            this._phenoType
                [BASE_CHROMOSOME]
                [STACK_POINTER][ADDRESS_CODON] -= 1;
        }

        /// <summary>
        /// Replaces the top with TRUE if it equals the data operand, FALSE otherwise, without
        /// popping. After _compare, an operand of GREATER_BYTE tests for greater than.
        /// </summary>
        private void _if(byte param)
        {
            if (this._phenoType[
                    BASE_CHROMOSOME
                    ][
                    this._safeStackCodonPointer(-1)
                ][PHENOTYPE_STACK_CODON] == param)
                this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-1)]
                    [PHENOTYPE_STACK_CODON] = TRUE;
            else
                this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-1)]
                    [PHENOTYPE_STACK_CODON] = FALSE;
        }

        /// <summary>
        /// Jumps only when the top is FALSE. _continue then increments the pointer, so execution
        /// resumes at the gene after the operand; operand 20 runs gene 21 next.
        /// </summary>
        private void _jumpIf(byte param) // otherwise jump
        {
            if (this._phenoType[
                    BASE_CHROMOSOME
                ][this._safeStackCodonPointer(-1)]
                    [PHENOTYPE_STACK_CODON] == FALSE)
            {
                this._phenoType[
                    BASE_CHROMOSOME
                ][PROGRAM_POINTER][ADDRESS_CODON] = param;
            }
            // The pop happens whether or not the jump was taken.
            this._phenoType[
                BASE_CHROMOSOME
            ][STACK_POINTER][ADDRESS_CODON]--;
        }

        /// <summary>
        /// Uses register B as an address and pushes the first codon of that gene, a register when
        /// below STARTING_ADDRESS and otherwise a gene of the current chromosome.
        /// </summary>
        private void _pushByAddress(byte dummyParam)
        {
            if (this._phenoType[
                         BASE_CHROMOSOME
                     ][REGB][ADDRESS_CODON]
                         < STARTING_ADDRESS)
            {
                // The post-increment writes at the stack pointer and then moves it up. Every push
                // follows this convention, which puts the top entry at the pointer minus one.
                this._phenoType[
                    BASE_CHROMOSOME
                    ][this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON]++
                ][PHENOTYPE_STACK_CODON]
                    = this._phenoType[
                        BASE_CHROMOSOME
                    ][
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][REGB][ADDRESS_CODON]
                    ][ADDRESS_CODON];
            }
            else
            {
                this._phenoType[
                        BASE_CHROMOSOME
                    ][
                    this._phenoType[
                            BASE_CHROMOSOME
                        ][STACK_POINTER][ADDRESS_CODON]++
                ][PHENOTYPE_STACK_CODON]
                    = this._phenoType[
                            this._safeChromosomePointer()
                        ][
                            this._phenoType[
                                BASE_CHROMOSOME
                            ][REGB][ADDRESS_CODON]
                    ][ADDRESS_CODON];
            }
        }

        /// <summary>
        /// Pops an address and loads the first codon of that gene into register B, the reverse of
        /// _pushByAddress. The loaded value does not go onto the stack.
        /// </summary>
        private void _popByAddress(byte dummyParam)
        {
            byte Address = this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(-1)][PHENOTYPE_STACK_CODON];
            // Removes the popped Value from the evaluation stack
            this._phenoType[
                BASE_CHROMOSOME
            ][STACK_POINTER][ADDRESS_CODON]--;

            // Registers always come from chromosome 0. Other addresses go through the clamping
            // overload, so a pointer past the last chromosome reads chromosome 0.
            byte ComeFromChromosome = Address < STARTING_ADDRESS ?
                BASE_CHROMOSOME
                : this._phenoType[
                    BASE_CHROMOSOME
                ][CHROMOSOME_POINTER][ADDRESS_CODON];

            this._phenoType[
                BASE_CHROMOSOME
            ][REGB][ADDRESS_CODON]
                = this._phenoType[
                    this._safeChromosomePointer(ComeFromChromosome)
                ][Address][ADDRESS_CODON];
        }

        /// <summary>
        /// Copies register B onto the stack; _pop does the reverse.
        /// </summary>
        private void _push(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._phenoType[
                BASE_CHROMOSOME
            ][STACK_POINTER][ADDRESS_CODON]++
                ][PHENOTYPE_STACK_CODON]
                = this._phenoType[
                    BASE_CHROMOSOME
                ][REGB][ADDRESS_CODON];
        }

        /// <summary>
        /// Pushes the instruction's own data operand as a literal.
        /// </summary>
        private void _pushParam(byte param)
        {
            this._phenoType[
                        BASE_CHROMOSOME
                    ][
                    this._phenoType[
                            BASE_CHROMOSOME
                        ][STACK_POINTER][ADDRESS_CODON]++
                ][PHENOTYPE_STACK_CODON]
                    = param;
        }

        /// <summary>
        /// Pre-decrements the stack pointer, then moves the former top into register B.
        /// </summary>
        private void _pop(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][REGB][ADDRESS_CODON]
                = this._phenoType[
                    BASE_CHROMOSOME
                ][--this._phenoType[
                    BASE_CHROMOSOME
                ][STACK_POINTER][ADDRESS_CODON]
                ][PHENOTYPE_STACK_CODON];
        }

        /// <summary>
        /// Passes registers A and C, which _initializePosition loads from the host's X and Y, to
        /// the host's Move.
        /// </summary>
        private void _move(byte dummyParam)
        {
            this._host.Move(
                this._phenoType[
                    BASE_CHROMOSOME
                ][REGA][ADDRESS_CODON],
                this._phenoType[
                    BASE_CHROMOSOME
                ][REGC][ADDRESS_CODON]
                );
        }

        /// <summary>
        /// Overwrites register A with the host's answer, so a later _move receives the sensed value
        /// unless A is set again.
        /// </summary>
        private void _sense(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][REGA][ADDRESS_CODON]
                = this._host.Sense(
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][REGA][ADDRESS_CODON],
                        this._phenoType[
                            BASE_CHROMOSOME
                        ][REGC][ADDRESS_CODON]
                    );
        }

        /// <summary>
        /// Saves the chromosome pointer and then the program pointer on the stack, switches to
        /// chromosome param and loads its entry point from that chromosome's PROGRAM_POINTER gene,
        /// where CreatePhenotype stored it. _return pops in the opposite order.
        /// </summary>
        private void _call(byte param)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(0)][PHENOTYPE_STACK_CODON]
                = this._phenoType[
                    BASE_CHROMOSOME
                ][CHROMOSOME_POINTER][ADDRESS_CODON];
            this._phenoType[
                BASE_CHROMOSOME
            ][STACK_POINTER][ADDRESS_CODON]++;
            this._phenoType[
                BASE_CHROMOSOME
            ][this._safeStackCodonPointer(0)][PHENOTYPE_STACK_CODON]
                = this._phenoType[
                    BASE_CHROMOSOME
                ][PROGRAM_POINTER][ADDRESS_CODON];
            this._phenoType[
                BASE_CHROMOSOME
            ][STACK_POINTER][ADDRESS_CODON]++;
            // The pointer is stored unclamped; the next line and Process clamp it. A call to a
            // missing chromosome therefore loads chromosome 0's own program pointer, leaving it
            // unchanged.
            this._phenoType[
                BASE_CHROMOSOME
            ][CHROMOSOME_POINTER][ADDRESS_CODON] = param;

            // Stored entry points sit one below the first instruction, and _continue increments
            // afterwards. An entry of 19 means gene 20 runs next.
            this._phenoType[
                BASE_CHROMOSOME
            ][PROGRAM_POINTER][ADDRESS_CODON]
                = this._phenoType[
                    _safeChromosomePointer(param)
                ][PROGRAM_POINTER][ADDRESS_CODON];
        }

        /// <summary>
        /// Pops the program pointer and then the chromosome pointer, undoing _call. The restored
        /// pointer is the call gene itself, which _continue steps past.
        /// </summary>
        private void _return(byte dummyParam)
        {
            this._phenoType[
                BASE_CHROMOSOME
            ][PROGRAM_POINTER][ADDRESS_CODON]
            = this._phenoType[
                    BASE_CHROMOSOME
                ][
                    --this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON]
                ][PHENOTYPE_STACK_CODON];

            this._phenoType[BASE_CHROMOSOME][CHROMOSOME_POINTER][ADDRESS_CODON]
            = this._phenoType[
                    BASE_CHROMOSOME
                ][
                    --this._phenoType[
                        BASE_CHROMOSOME
                    ][STACK_POINTER][ADDRESS_CODON]
                ][PHENOTYPE_STACK_CODON];
        }

        /// <summary>
        /// Delegates to the host without touching the stack or registers.
        /// </summary>
        private void _consume(byte dummyParam)
        {
            this._host.Consume();
        }
        #endregion

        /// <summary>
        /// Executes the gene at the program pointer of the current chromosome, charges the host,
        /// and hands off to _continue. Returning at once when Cycle is below 1 is one of the two
        /// ways the recursion with _continue ends.
        /// </summary>
        public void Process()
        {
            if (this._host.Cycle < 1)
                return;

            // Reads through the clamped chromosome pointer, so an invalid pointer executes
            // chromosome 0.
            byte[] Instruction = this._phenoType[
                this._safeChromosomePointer()
            ][this._phenoType[
                        BASE_CHROMOSOME
                    ][PROGRAM_POINTER][ADDRESS_CODON]];

            // Opcodes from 25 up, such as CONST_CODE or the padding code, do nothing but still
            // cost one cycle.
            if (Instruction[PHENOTYPE_INSTRUCTION_CODON] < InstructionSet.Count)
            {
                // Moves cost the host's MoveCost and every other valid opcode costs one. The
                // charge is taken before the handler runs, so a move may drive Cycle below 1 and
                // the next Process returns.
                if (Instruction[PHENOTYPE_INSTRUCTION_CODON] == MOVE_CODE)
                {
                    this._host.Cycle -= this._host.MoveCost;
                }
                else
                {
                    this._host.Cycle -= 1;
                }

                // Dispatches with the opcode as the array index and the data codon as the operand.
                this._instructions[Instruction[PHENOTYPE_INSTRUCTION_CODON]](Instruction[PHENOTYPE_DATA_CODON]);
            }
            else
            {
               this._host.Cycle -= 1;
            }

            this._continue();
        }

        /// <summary>
        /// Offsets are relative to the stack pointer: -1 reads the top and -2 the entry below.
        /// Positions that would be negative read slot 0.
        /// </summary>
        public byte GetStackValue(int suffix)
        {
            return this._phenoType[BASE_CHROMOSOME][this._safeStackCodonPointer(suffix)][PHENOTYPE_STACK_CODON];
        }

        /// <summary>
        /// Sets the evaluation space for an evaluation of two operands.
        /// Only useful for testing purposes.
        /// </summary>
        /// <param name="operand1">The first operand of the evaluation.</param>
        /// <param name="operand2">The second operand of the evaluation.</param>
        public void PrepareOperands(byte operand1, byte operand2)
        {
            // Overwrites the two slots below the stack pointer without moving it; after
            // CreateBlankPhenotype these are slots 8 and 9.
            this._phenoType[
                BASE_CHROMOSOME
            ][
                this._safeStackCodonPointer(-2)
            ][
                PHENOTYPE_STACK_CODON
            ] = operand1;
            this._phenoType[
                BASE_CHROMOSOME
            ][
                this._safeStackCodonPointer(-1)
            ][
                PHENOTYPE_STACK_CODON
            ] = operand2;
        }

        /// <summary>
        /// Executes a command without the organism's "knowledge".
        /// Only useful for testing purposes.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        public void ExecuteAdHocCommand(Common.Command command, byte parameter)
        {
            // Runs the handler directly, so no cycles are charged and the program pointer does not
            // advance. A command missing from the set throws KeyNotFoundException from the
            // SortedList lookup.
            this._instructions[GetCommandCode(command)](parameter);
        }

        /// <summary>
        /// Gets the result of an ad-hoc evaluation.
        /// Only useful for testing purposes.
        /// </summary>
        /// <returns>The result of the evaluation.</returns>
        public byte GetEvaluationStackResult()
        {
            // Pops by pre-decrementing the stack pointer. With the pointer at 10 and operands 4
            // and 6 prepared, add leaves 10 in slot 8 and the pointer at 9; this call moves it to
            // 8 and returns 10.
            return this._phenoType[
                BASE_CHROMOSOME
            ][
                --this._phenoType[
                    BASE_CHROMOSOME
                ][STACK_POINTER][ADDRESS_CODON]
            ][
                PHENOTYPE_STACK_CODON
            ];
        }

        /// <summary>
        /// Gets the value from address.
        /// Only useful for testing purposes.
        /// </summary>
        /// <param name="chromosome">The chromosome.</param>
        /// <param name="gene">The gene.</param>
        /// <returns>The value from the specified position on the genome (phenotype).</returns>
        public byte GetValueFromAddress(byte chromosome, byte gene)
        {
            // Reads without clamping, so a chromosome index past the last chromosome throws
            // IndexOutOfRangeException.
            return this._phenoType[chromosome][gene][ADDRESS_CODON];
        }

        /// <summary>
        /// Returns the clamped chromosome pointer and the program pointer, the same pair Process
        /// uses to choose the next gene.
        /// </summary>
        public byte[] GetCurrentGeneAddress()
        {
            byte[] GeneAddress = new byte[2];

            GeneAddress[0] = this._safeChromosomePointer();
            GeneAddress[1] = this._phenoType
                [BASE_CHROMOSOME]
                [PROGRAM_POINTER][ADDRESS_CODON];

            return GeneAddress;
        }

        /// <summary>
        /// Builds a single-chromosome phenotype without a genotype, with register A, B and C values
        /// taken from the arguments.
        /// </summary>
        public void CreateBlankPhenotype(byte regA, byte regB, byte regC)
        {
            this._phenoType = new byte[1][][];
            this._phenoType[BASE_CHROMOSOME] = new byte[256][];
            for (int i = 0; i < 256; i++)
            {
                this._phenoType
                    [BASE_CHROMOSOME]
                    [i] = new byte[2];
                // Fills all addressable bits with zero.
                this._phenoType
                    [BASE_CHROMOSOME]
                    [i].Populate<byte>();
            }
            // The stack begins at gene 10, above the six register genes.
            this._phenoType
                [BASE_CHROMOSOME]
                [STACK_POINTER][ADDRESS_CODON] = 10;

            this._phenoType
                [BASE_CHROMOSOME]
                [REGA][ADDRESS_CODON] = regA;
            this._phenoType
                [BASE_CHROMOSOME]
                [REGB][ADDRESS_CODON] = regB;
            this._phenoType
                [BASE_CHROMOSOME]
                [REGC][ADDRESS_CODON] = regC;
        }

        /// <summary>
        /// Expands each chromosome's gene list into 256 genes. Genes land at consecutive indices
        /// starting from the address codon of the list's first gene, and every other slot gets data
        /// 0 and the padding opcode. Each list needs at least one gene, since its first element is
        /// read.
        /// </summary>
        public void CreatePhenotype(System.Collections.Generic.List<IGene>[] genoType)
        {
            // here is where values from the genotype are passed
            this._phenoType = new byte[genoType.Length][][];
            for (int ChromosomeIndex = 0; ChromosomeIndex < genoType.Length; ChromosomeIndex++)
            {
                this._phenoType
                    [ChromosomeIndex] = new byte[256][];
                // A first address of 10 with 3 genes fills slots 10 to 12 from the list and pads 0
                // to 9 and 13 to 255. Genes that would land past index 255 are dropped.
                int NextIndex = genoType[ChromosomeIndex][0].Codons[0];

                for (int i = 0; i < NextIndex; i++)
                {
                    this._phenoType
                        [ChromosomeIndex]
                        [i] = new byte[2];

                    this._phenoType
                            [ChromosomeIndex][i][PHENOTYPE_DATA_CODON]
                        = NO_OPERATION;

                    this._phenoType
                            [ChromosomeIndex][i][PHENOTYPE_INSTRUCTION_CODON]
                        = DEFAULT_INSTRUCTION_CODE;
                }

                int j = 0;
                
                // The genotype's address codons are not copied; a gene's slot comes from its list
                // position.
                for (; j < genoType[ChromosomeIndex].Count && j + NextIndex < 256; j++)
                {
                    this._phenoType
                        [ChromosomeIndex]
                        [j + NextIndex] = new byte[2];

                    this._phenoType
                            [ChromosomeIndex]
                            [j + NextIndex][PHENOTYPE_DATA_CODON]
                        = genoType[ChromosomeIndex][j]
                                .Codons[GENOTYPE_DATA_CODON];

                    this._phenoType
                            [ChromosomeIndex]
                            [j + NextIndex][PHENOTYPE_INSTRUCTION_CODON]
                        = genoType[ChromosomeIndex][j]
                                .Codons[GENOTYPE_INSTRUCTION_CODON];
                }

                for (int x = j; x + NextIndex < 256; x++)
                {
                    this._phenoType
                        [ChromosomeIndex]
                        [x + NextIndex] = new byte[2];

                    this._phenoType
                            [ChromosomeIndex]
                            [x + NextIndex][PHENOTYPE_DATA_CODON]
                        = NO_OPERATION;

                    this._phenoType
                            [ChromosomeIndex]
                            [x + NextIndex][PHENOTYPE_INSTRUCTION_CODON]
                        = DEFAULT_INSTRUCTION_CODE;
                }

                int firstInstruction = 0;
                // Skips leading CONST_CODE genes to find the entry gene, but never past the last
                // gene, so an all-constant list uses its last gene.
                while (firstInstruction < genoType[ChromosomeIndex].Count - 1 && genoType[ChromosomeIndex][firstInstruction]
                                     .Codons[GENOTYPE_INSTRUCTION_CODON] == CONST_CODE)
                {
                    firstInstruction++;
                }

                // Stores the entry gene's address minus one in this chromosome's PROGRAM_POINTER
                // gene. For chromosome 0 this is the live pointer, and Process runs the gene at
                // the pointer before incrementing; an address of 0 wraps to 255. For other
                // chromosomes _call reads it.
                this._phenoType
                    [ChromosomeIndex]
                    [PROGRAM_POINTER][ADDRESS_CODON]
                    = (byte)(genoType[ChromosomeIndex][firstInstruction]
                            .Codons[ADDRESS_CODON] - 1);
            }
            // Runs after all chromosomes exist and writes the host's position into registers A and
            // C of chromosome 0.
            this._initializePosition();
        }

        /// <summary>
        /// Binds every command's handler to this instance and copies them into _instructions.
        /// InstructionSet is static, so each new Processor rebinds the shared entries, but the
        /// array built here keeps this instance's delegates.
        /// </summary>
        public Processor(Common.IOrganism host)
        {
            this._host = host;

            InstructionSet[Common.Command.invert].Method = _invert;
            InstructionSet[Common.Command.write].Method = _write;
            InstructionSet[Common.Command.add].Method = _add;
            InstructionSet[Common.Command.subtract].Method = _subtract;
            InstructionSet[Common.Command.compare].Method = _compare;
            InstructionSet[Common.Command.@if].Method = _if;
            InstructionSet[Common.Command.jumpIf].Method = _jumpIf;
            InstructionSet[Common.Command.pushByAddress].Method = _pushByAddress;
            InstructionSet[Common.Command.popByAddress].Method = _popByAddress;
            InstructionSet[Common.Command.push].Method = _push;
            InstructionSet[Common.Command.pop].Method = _pop;
            // The set commands write the operand straight into a register, so setPP and setCP act
            // as unconditional jumps; setPP with n resumes at n plus one after _continue.
            InstructionSet[Common.Command.setGA].Method = (byte a) => { this._phenoType[
                        BASE_CHROMOSOME
                    ][REGA][ADDRESS_CODON] = a; };
            InstructionSet[Common.Command.setGB].Method = (byte b) => { this._phenoType[
                        BASE_CHROMOSOME
                    ][REGB][ADDRESS_CODON] = b; };
            InstructionSet[Common.Command.setGC].Method = (byte c) => { this._phenoType[
                        BASE_CHROMOSOME
                    ][REGC][ADDRESS_CODON] = c; };
            InstructionSet[Common.Command.setPP].Method = (byte p) => { this._phenoType[
                        BASE_CHROMOSOME
                    ][PROGRAM_POINTER][ADDRESS_CODON] = p; };
            InstructionSet[Common.Command.setCP].Method = (byte ch) => { this._phenoType[
                        BASE_CHROMOSOME
                    ][CHROMOSOME_POINTER][ADDRESS_CODON] = ch; };
            InstructionSet[Common.Command.move].Method = _move;
            InstructionSet[Common.Command.consume].Method = _consume;
            InstructionSet[Common.Command.and].Method = _and;
            InstructionSet[Common.Command.or].Method = _or;
            InstructionSet[Common.Command.call].Method = _call;
            InstructionSet[Common.Command.@return].Method = _return;
            InstructionSet[Common.Command.sense].Method = _sense;
            InstructionSet[Common.Command.pushParam].Method = _pushParam;

            // Ordering by code makes each index equal its opcode, which Process relies on for
            // dispatch.
            this._instructions
                = InstructionSet.OrderBy(x => x.Value.Code)
                .Select(x => x.Value.Method).ToArray<Action<byte>>();
        }

        #region Utils

        /// <summary>
        /// Throws KeyNotFoundException for a command not in the set.
        /// </summary>
        public static byte GetCommandCode(Common.Command command)
        {
            return InstructionSet[command].Code;
        }

        /// <summary>
        /// Searches linearly. Codes are unique, so First returns the one match, and an unknown code
        /// gives null_command.
        /// </summary>
        public static Common.Command GetCommandFromCode(byte code)
        {
            return (InstructionSet.Any(x => x.Value.Code == code)) ?
                InstructionSet.Where(x => x.Value.Code == code)
            .Select(x => x.Key)
            .First() :
            Common.Command.null_command;
        }

        /// <summary>
        /// Turns a _compare result byte back into text for display.
        /// </summary>
        public static string GetBooleanOperatorFromCode(byte code)
        {
            return (code == GREATER_BYTE) ? "greater than"
                : (code == LESSER_BYTE) ? "lesser than"
                : (code == EQUAL_BYTE) ? "equal to"
                : "unknown operator";
        }
        #endregion

        /// <summary>
        /// Falls back to chromosome 0 when the pointer is past the last chromosome; pointer 5 with
        /// 3 chromosomes gives 0.
        /// </summary>
        private byte _safeChromosomePointer()
        {
            if (this._phenoType[BASE_CHROMOSOME]
                    [CHROMOSOME_POINTER][ADDRESS_CODON]
                    >= this._phenoType.GetLength(0))
            {
                return 0;
            }
            else
                return this._phenoType
                    [BASE_CHROMOSOME]
                    [CHROMOSOME_POINTER][ADDRESS_CODON];
        }

        /// <summary>
        /// Applies the same fallback to an explicit chromosome index.
        /// </summary>
        private byte _safeChromosomePointer(byte param)
        {
            if (param >= this._phenoType.GetLength(0))
            {
                return 0;
            }
            else
                return param;
        }

        /// <summary>
        /// Turns an offset from the stack pointer into a slot index, clamping negatives to slot 0:
        /// pointer 1 with offset -2 gives 0 rather than -1.
        /// </summary>
        private byte _safeStackCodonPointer(int Suffix)
        {
            if (this._phenoType[BASE_CHROMOSOME]
                    [STACK_POINTER]
                    [ADDRESS_CODON] + Suffix < 0)
            {
                return 0;
            }
            else
                return (byte)(this._phenoType[BASE_CHROMOSOME]
                    [STACK_POINTER]
                    [ADDRESS_CODON] + Suffix);
        }

        /// <summary>
        /// Casting the host coordinates to bytes keeps only the low eight bits, so an X of 300
        /// becomes 44.
        /// </summary>
        private void _initializePosition()
        {
            _phenoType
                [BASE_CHROMOSOME]
                [REGA][ADDRESS_CODON] = (byte)_host.PositionX;
            _phenoType
                [BASE_CHROMOSOME]
                [REGC][ADDRESS_CODON] = (byte)_host.PositionY;
        }
    }
}
