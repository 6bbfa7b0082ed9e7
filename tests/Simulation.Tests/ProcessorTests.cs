/*
 * Drives one Processor directly, outside any tube. xUnit builds the class anew for each test, so
 * each test starts from a blank phenotype. PrepareOperands pushes two values, and
 * ExecuteAdHocCommand runs one command with one parameter. GetEvaluationStackResult,
 * GetValueFromAddress and GetCurrentGeneAddress then read back the stack top, memory and the
 * chromosome and position pointer.
 */
using Bioverse;
using Common;
using Common.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Simulation.Tests.Genomes;

namespace Simulation.Tests
{
    public class ProcessorTests
    {
        private readonly Processor _processor = new Processor(new Organism(5, 5));

        public ProcessorTests()
        {
            // The 42 is the value push later copies from RegB, so this call is what seeds RegB.
            this._processor.CreateBlankPhenotype(0, 42, 0);
        }

        [Theory]
        [InlineData(Command.add, 3, 4, 7)]
        [InlineData(Command.subtract, 9, 4, 5)]
        [InlineData(Command.compare, 5, 3, Processor.GREATER_BYTE)]
        [InlineData(Command.compare, 3, 5, Processor.LESSER_BYTE)]
        [InlineData(Command.compare, 4, 4, Processor.EQUAL_BYTE)]
        [InlineData(Command.and, 2, 3, 1)]
        [InlineData(Command.and, 1, 0, 0)]
        [InlineData(Command.or, 0, 5, 1)]
        [InlineData(Command.or, 0, 0, 0)]
        public void BinaryInstructionsReplaceTheTwoTopOperandsWithTheirResult(Command command, byte operand1, byte operand2, byte result)
        {
            // operand1 goes under operand2, so subtract gives 9 - 4 = 5. and and or treat non-zero
            // as true, so 2 and 3 gives 1.
            this._processor.PrepareOperands(operand1, operand2);
            this._processor.ExecuteAdHocCommand(command, 0);
            Assert.Equal(result, this._processor.GetEvaluationStackResult());
        }

        [Fact]
        public void IfSetsTheTopToTrueOnAMatchAndJumpIfJumpsOnlyOnFalse()
        {
            // if 5 finds 5 on top, which is a match, so jumpIf stays at position 0. With 6 on top
            // there is no match, and jumpIf moves the pointer to 40.
            this._processor.PrepareOperands(0, 5);
            this._processor.ExecuteAdHocCommand(Command.@if, 5);
            this._processor.ExecuteAdHocCommand(Command.jumpIf, 40);
            Assert.Equal(0, this._processor.GetCurrentGeneAddress()[1]);

            this._processor.PrepareOperands(0, 6);
            this._processor.ExecuteAdHocCommand(Command.@if, 5);
            this._processor.ExecuteAdHocCommand(Command.jumpIf, 40);
            Assert.Equal(40, this._processor.GetCurrentGeneAddress()[1]);
        }

        [Fact]
        public void PushAndPopMoveValuesBetweenRegBAndTheStack()
        {
            // push copies RegB's 42, while pushParam pushes its own parameter 17.
            this._processor.ExecuteAdHocCommand(Command.push, 0);
            Assert.Equal(42, this._processor.GetEvaluationStackResult());
            this._processor.ExecuteAdHocCommand(Command.pushParam, 17);
            Assert.Equal(17, this._processor.GetEvaluationStackResult());

            this._processor.PrepareOperands(0, 9);
            // pop takes the top value 9 off the stack into RegB.
            this._processor.ExecuteAdHocCommand(Command.pop, 0);
            Assert.Equal(9, this._processor.GetValueFromAddress(0, Processor.REGB));
        }

        [Fact]
        public void WriteStoresTheTopAtTheAddressBelowIt()
        {
            // write takes the value from the top and the address from just below it. That address
            // may be the REGA register or a memory cell such as 30.
            this._processor.PrepareOperands(Processor.REGA, 77);
            this._processor.ExecuteAdHocCommand(Command.write, 0);
            Assert.Equal(77, this._processor.GetValueFromAddress(0, Processor.REGA));

            this._processor.PrepareOperands(30, 66);
            this._processor.ExecuteAdHocCommand(Command.write, 0);
            Assert.Equal(66, this._processor.GetValueFromAddress(0, 30));
        }

        [Fact]
        public void CallEntersAChromosomeAndReturnComesBack()
        {
            // There is one gene per chromosome, the last holding a constant. Right after
            // CreatePhenotype the pointer reads chromosome 0, position 9, one below the first
            // address 10.
            this._processor.CreatePhenotype(new[]
            {
                new List<IGene> { CommandGene(10, 0, Command.consume) },
                new List<IGene> { CommandGene(20, 0, Command.consume) },
                new List<IGene> { new Gene(30, 7, Processor.CONST_CODE) }
            });
            Assert.Equal(new byte[] { 0, 9 }, this._processor.GetCurrentGeneAddress());

            // call 1 goes to chromosome 1 at 19, one below its address 20. return brings the
            // pointer back to 0, 9.
            this._processor.ExecuteAdHocCommand(Command.call, 1);
            Assert.Equal(new byte[] { 1, 19 }, this._processor.GetCurrentGeneAddress());
            this._processor.ExecuteAdHocCommand(Command.@return, 0);
            Assert.Equal(new byte[] { 0, 9 }, this._processor.GetCurrentGeneAddress());

            this._processor.ExecuteAdHocCommand(Command.call, 2);
            Assert.Equal(new byte[] { 2, 29 }, this._processor.GetCurrentGeneAddress());
        }

        [Fact]
        public void CodesMapToCommandsBothWays()
        {
            // 16 is also move's place in the Command enum.
            Assert.Equal(16, Processor.GetCommandCode(Command.move));
            Assert.Equal(Command.move, Processor.GetCommandFromCode(16));
            Assert.Equal(Command.null_command, Processor.GetCommandFromCode(99));
            // Codes 0 to 24 give 25 different commands and none of them is null_command. 99 falls
            // outside that range and gives null_command.
            Assert.Equal(25, Enumerable.Range(0, 25).Select(x => Processor.GetCommandFromCode((byte)x)).Where(x => x != Command.null_command).Distinct().Count());

            Assert.Equal("equal to", Processor.GetBooleanOperatorFromCode(Processor.EQUAL_BYTE));
            Assert.Equal("greater than", Processor.GetBooleanOperatorFromCode(Processor.GREATER_BYTE));
            Assert.Equal("lesser than", Processor.GetBooleanOperatorFromCode(Processor.LESSER_BYTE));
            // Any code other than the three comparison bytes reads as unknown operator.
            Assert.Equal("unknown operator", Processor.GetBooleanOperatorFromCode(7));
        }
    }
}
