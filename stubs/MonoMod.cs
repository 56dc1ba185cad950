// Stand-in for MonoMod.Cil on Mono.Cecil: the IL context, cursor and matchers that the plugin's IL hook uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        internal readonly Collection<Instruction> Instrs;

        internal ILContext(MethodDefinition method) => Instrs = method.Body.Instructions;
    }

    public class ILCursor
    {
        private readonly ILContext context;

        public int Index { get; set; }

        public ILCursor(ILContext context) => this.context = context;

        // Moves before the first run of instructions, from Index on, that the predicates match.
        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            Collection<Instruction> instrs = context.Instrs;
            for (int i = Index; i + predicates.Length <= instrs.Count; i++)
            {
                if (Enumerable.Range(0, predicates.Length).All(j => predicates[j](instrs[i + j])))
                {
                    Index = i;
                    return this;
                }
            }
            throw new KeyNotFoundException("No instructions match the pattern");
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        public ILCursor Emit(OpCode opcode, float operand) => Insert(Instruction.Create(opcode, operand));

        private ILCursor Insert(Instruction instruction)
        {
            context.Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchDup(this Instruction instr) => instr.OpCode.Code == Code.Dup;

        public static bool MatchStloc(this Instruction instr, int value)
        {
            Code code = instr.OpCode.Code;
            if (code >= Code.Stloc_0 && code <= Code.Stloc_3)
            {
                return code - Code.Stloc_0 == value;
            }
            return (code == Code.Stloc_S || code == Code.Stloc) && ((VariableDefinition)instr.Operand).Index == value;
        }
    }
}
