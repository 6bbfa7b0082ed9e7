/*
 * Pairs a one-byte command code with a handler that takes a byte; with the one-argument
 * constructor, invoking Method does nothing instead of failing.
 */
using Common;
using System;

namespace Bioverse
{
    internal class Instruction
    {
        public Action<byte> Method;
        public byte Code;

        public Instruction(byte Code)
        {
            this.Method += (byte b) => { };
            this.Code = Code;
        }

        public Instruction(byte Code, Action<byte> Method)
        {
            this.Method = Method;
            this.Code = Code;
        }
    }
}
