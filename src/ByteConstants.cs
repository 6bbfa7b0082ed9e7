/*
 * Defines a set of named integer codes from 0 to 23 in the Bioverse namespace. Every member has
 * its own value and the values have no gaps, so a member converts directly to and from its int
 * code.
 */
namespace Bioverse {
    public enum ByteConstants:int {
        BASE_CHROMOSOME = 0,
        REGA = 1,
        REGB = 2,
        REGC = 3,
        PROGRAM_POINTER = 4,
        CHROMOSOME_POINTER = 5,
        STACK_POINTER = 6,
        PHENOTYPE_DATA_CODON = 7, 
        PHENOTYPE_INSTRUCTION_CODON = 8, 
        PHENOTYPE_STACK_CODON = 9,
        /// <summary>
        /// Some lines declare two members. The values still rise by one in the order written, so
        /// inserting a member shifts every value after it.
        /// </summary>
        DEFAULT_INSTRUCTION_CODE = 10, CONST_CODE = 11,
        MOVE_CODE = 12,
        NO_OPERATION = 13,
        EQUAL_BYTE = 14,
        GREATER_BYTE = 15,
        LESSER_BYTE = 16,
        ADDRESS_CODON = 17, GENOTYPE_DATA_CODON = 18,
        GENOTYPE_INSTRUCTION_CODON = 19,
        GENOTYPE_STACK_CODON = 20,
        TRUE = 21,
        FALSE = 22, STARTING_ADDRESS = 23
       

    }
}
