// Stand-in for MonoMod (IL cursor API), written for this project from its callers only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil {
    public enum MoveType { Before, After, AfterLabel }

    // The target method's IL as read by Cecil from its assembly file. Cursors insert into Instrs;
    // ILHook later maps the result onto Harmony's instruction list.
    public class ILContext {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }
        public Mono.Cecil.Cil.MethodBody Body => Method.Body;
        public Collection<Instruction> Instrs => Body.Instructions;
        internal readonly Instruction[] OriginalInstrs;
        internal readonly Dictionary<Instruction, Delegate> Delegates = new();
        internal readonly Dictionary<Instruction, Instruction> LabelTakers = new(); // original -> emitted that takes its labels

        public ILContext(MethodBase method) {
            string path = method.Module.Assembly.Location;
            if (string.IsNullOrEmpty(path)) throw new NotSupportedException($"ILContext: {method} has no assembly file");
            var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)));
            Method = module.LookupToken(method.MetadataToken) as MethodDefinition
                ?? throw new MissingMethodException($"ILContext: no method with token {method.MetadataToken:X8} for {method}");
            if (!Method.HasBody) throw new NotSupportedException($"ILContext: {method} has no IL body");
            OriginalInstrs = new Instruction[Instrs.Count];
            Instrs.CopyTo(OriginalInstrs, 0);
        }
    }

    public class ILCursor {
        public ILContext Context { get; }
        int index;
        bool atMatch, takeLabels;
        public ILCursor(ILContext context) { Context = context; }

        public int Index { get => index; set { index = value; atMatch = takeLabels = false; } }
        public Collection<Instruction> Instrs => Context.Instrs;
        public Instruction Next => index < Instrs.Count ? Instrs[index] : null;

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
            for (int i = index + (atMatch ? 1 : 0); i + predicates.Length <= Instrs.Count; i++) {
                int n = 0;
                while (n < predicates.Length && predicates[n](Instrs[i + n])) n++;
                if (n < predicates.Length) continue;
                Index = moveType == MoveType.After ? i + predicates.Length : i;
                atMatch = moveType != MoveType.After;
                takeLabels = moveType == MoveType.AfterLabel;
                return true;
            }
            return false;
        }
        public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) =>
            TryGotoNext(moveType, predicates) ? this
            : throw new KeyNotFoundException($"ILCursor: no match for {predicates.Length} predicate(s) after index {index} in {Context.Method.FullName}");

        // Operand may be a primitive, string, System.Reflection member/Type, or a Cecil Instruction (branch target).
        public ILCursor Emit(OpCode opcode, object operand = null) {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand;
            return Insert(instr);
        }
        // Calls del with the values on the stack as its arguments (pushes its result, if any).
        public ILCursor EmitDelegate<T>(T del) where T : Delegate {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = OpCodes.Call;
            instr.Operand = typeof(T).GetMethod("Invoke");
            Context.Delegates[instr] = del;
            return Insert(instr);
        }
        ILCursor Insert(Instruction instr) {
            if (takeLabels && Next is { } next && Array.IndexOf(Context.OriginalInstrs, next) >= 0)
                Context.LabelTakers.TryAdd(next, instr);
            Instrs.Insert(index, instr);
            index++;
            atMatch = takeLabels = false;
            return this;
        }
    }

    public static class ILPatternMatchingExt {
        static bool IsMethod<T>(object operand, string name) => operand switch {
            MethodReference m => m.Name == name && m.DeclaringType.FullName == typeof(T).FullName?.Replace('+', '/'),
            MethodBase m => m.Name == name && m.DeclaringType == typeof(T),
            _ => false,
        };
        /// <summary>
        /// Call is accepted as well as callvirt here; MonoMod's MatchCallvirt matches callvirt
        /// only.
        /// </summary>
        public static bool MatchCallvirt<T>(this Instruction instr, string name) =>
            (instr.OpCode.Code == Code.Callvirt || instr.OpCode.Code == Code.Call) && IsMethod<T>(instr.Operand, name);
    }
}
