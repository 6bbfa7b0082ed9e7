/*
 * Turns the instruction at the processor's current address into a readable line for display. It
 * reads the phenotype and stack through the Processor passed in. Registers A, B and C are read as
 * the data codon of fixed genes on the base chromosome, so each read shows their current value.
 */
using Common;
using System;
using System.Linq;

namespace Bioverse
{
    class InstructionInterpreter
    {
        private Processor _processor;

        /// <summary>
        /// Read on each access and never cached, so the text follows the registers as the processor
        /// changes them.
        /// </summary>
        private byte _rega
        {
            get { return this._processor.PhenoType[Processor.Constants[ByteConstants.BASE_CHROMOSOME]][Processor.Constants[ByteConstants.REGA]][Processor.Constants[ByteConstants.PHENOTYPE_DATA_CODON]]; }
        }

        private byte _regb
        {
            get { return this._processor.PhenoType[Processor.Constants[ByteConstants.BASE_CHROMOSOME]][Processor.Constants[ByteConstants.REGB]][Processor.Constants[ByteConstants.PHENOTYPE_DATA_CODON]]; }
        }

        private byte _regc
        {
            get { return this._processor.PhenoType[Processor.Constants[ByteConstants.BASE_CHROMOSOME]][Processor.Constants[ByteConstants.REGC]][Processor.Constants[ByteConstants.PHENOTYPE_DATA_CODON]]; }
        }

        public InstructionInterpreter(Processor Processor)
        {
            this._processor = Processor;
        }

        public string Interpret()
        {
            byte[] currentAddress = this._processor.GetCurrentGeneAddress();
            // Each instruction is a pair: byte 1 holds the command code and byte 0 holds its
            // parameter.
            byte[] instruction = this._processor.PhenoType[currentAddress[0]][currentAddress[1]];
            switch (Processor.GetCommandFromCode(instruction[1]))
            {
                case Common.Command.add:
                    // Binary operations show the operand at stack offset -2 on the left and the
                    // one at -1 on the right.
                    return String.Format("{0} + {1}", this._processor.GetStackValue(-2), this._processor.GetStackValue(-1));
                case Common.Command.subtract:
                    return String.Format("{0} - {1}", this._processor.GetStackValue(-2), this._processor.GetStackValue(-1));
                case Common.Command.and:
                    return String.Format("{0} && {1}", this._processor.GetStackValue(-2), this._processor.GetStackValue(-1));
                case Common.Command.or:
                    return String.Format("{0} || {1}", this._processor.GetStackValue(-2), this._processor.GetStackValue(-1));
                case Common.Command.compare:
                    return String.Format("Compare {0} to {1}", this._processor.GetStackValue(-2), this._processor.GetStackValue(-1));
                case Common.Command.move:
                    return String.Format("Move {0}", this._getDirection());
                case Common.Command.@if:
                    return String.Format("If compare flag is {0} set (true)", Processor.GetBooleanOperatorFromCode(instruction[0]));
                case Common.Command.jumpIf:
                    return String.Format("Jump to {0} if (false)", instruction[0]);
                case Common.Command.setGB:
                    return String.Format("RegB := {0}", instruction[0]);
                case Common.Command.write:
                    // Here offset -1 is the value written and -2 is the address, the reverse of
                    // the order in the arithmetic cases.
                    return String.Format("Write {0} to address: {1}", this._processor.GetStackValue(-1), this._processor.GetStackValue(-2));
                case Common.Command.push:
                    // Both push and pushByAddress show register B, not the instruction's
                    // parameter.
                    return String.Format("Push {0} to the stack", this._regb);
                case Common.Command.pushByAddress:
                    return String.Format("Push value from address {0} to the stack", this._regb);
                case Common.Command.pushParam:
                    return String.Format("Push param {0} to the stack", instruction[0]);
                case Common.Command.pop:
                    return String.Format("Pop {0} to RegB", this._processor.GetStackValue(-1));
                case Common.Command.popByAddress:
                    return String.Format("Pop from address {0} to RegB", this._processor.GetStackValue(-1));
                case Common.Command.call:
                    return String.Format("Call procedure on chromosome {0}", instruction[0]);
                case Common.Command.sense:
                    return String.Format("Sense {0}", this._getDirection());
                default:
                    break;
            }
            // Commands without a case here give an empty string.
            return "";
        }

        /// <summary>
        /// Decodes registers C and A as a vertical and a horizontal step: 101 means up or left, and
        /// 1 means down or right. E.g. C=101 with A=1 gives "upright". If neither register matches,
        /// the raw values are shown as "A, C".
        /// </summary>
        private string _getDirection()
        {
            string dirY = "";
            string dirX = "";
            if (this._regc == 101) dirY = "up";
            if (this._regc == 1) dirY = "down";
            if (this._rega == 101) dirX = "left";
            if (this._rega == 1) dirX = "right";
            string direction = dirY + dirX;
            if (direction == "") direction = String.Format("{0}, {1}", this._rega, this._regc);
            return direction;
        }
    }
}
