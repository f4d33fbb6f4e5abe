// Stand-in for MonoMod (ILHook), written for this project from its callers only; applies the edits with Harmony.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using MonoMod.Cil;
using Cecil = Mono.Cecil.Cil;

namespace MonoMod.RuntimeDetour {
    // Note: the target must not be inlined into its callers (mark stand-in targets NoInlining).
    public class ILHook : IDisposable {
        static readonly Dictionary<int, ILHook> hooks = new();
        static readonly List<Delegate> delegates = new();
        static readonly ConditionalWeakTable<CodeInstruction, object> emitted = new(); // inserted by any ILHook
        static readonly Dictionary<short, OpCode> opcodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        static int lastId;

        public MethodBase Method { get; }
        readonly ILContext context;
        readonly Harmony harmony;
        readonly int id;
        readonly Dictionary<Cecil.Instruction, int> delegateIds = new();

        /// <summary>
        /// MonoMod's ILHook can also be created unapplied and switched with Apply and Undo. This
        /// stub has no such members: it patches once, here, and the edits are fixed from then on.
        /// </summary>
        public ILHook(MethodBase method, ILContext.Manipulator manipulator) {
            Method = method;
            context = new ILContext(method);
            manipulator(context);
            lock (hooks) {
                id = ++lastId;
                hooks[id] = this;
                foreach (var (instr, del) in context.Delegates) { delegateIds[instr] = delegates.Count; delegates.Add(del); }
            }
            harmony = new Harmony($"MonoMod.ILHook.{id}");
            try { harmony.Patch(method, transpiler: new HarmonyMethod(MakeTranspiler(id))); }
            catch { try { Dispose(); } catch { } throw; } // e.g. Harmony 2.4.3 can't rebuild methods with exception filters
        }

        public void Dispose() {
            lock (hooks) if (!hooks.Remove(id)) return; // from here on our transpiler leaves the IL unchanged
            try { harmony.Unpatch(Method, HarmonyPatchType.All, harmony.Id); }
            finally { lock (hooks) foreach (int d in delegateIds.Values) delegates[d] = null; }
        }

        // Each hook needs its own static transpiler method so Harmony keeps the patches apart.
        static MethodInfo MakeTranspiler(int id) {
            var tb = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName($"ILHookTranspiler{id}"), AssemblyBuilderAccess.RunAndCollect)
                .DefineDynamicModule("m").DefineType($"T{id}", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var mb = tb.DefineMethod("Transpiler", MethodAttributes.Public | MethodAttributes.Static,
                typeof(IEnumerable<CodeInstruction>), new[] { typeof(IEnumerable<CodeInstruction>), typeof(ILGenerator) });
            mb.DefineParameter(1, ParameterAttributes.None, "instructions");
            mb.DefineParameter(2, ParameterAttributes.None, "generator");
            var g = mb.GetILGenerator();
            g.Emit(OpCodes.Ldc_I4, id); g.Emit(OpCodes.Ldarg_0); g.Emit(OpCodes.Ldarg_1);
            g.Emit(OpCodes.Call, typeof(ILHook).GetMethod(nameof(Transpile)));
            g.Emit(OpCodes.Ret);
            return tb.CreateType().GetMethod("Transpiler");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Delegate GetDelegate(int id) { lock (hooks) return delegates[id]; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<CodeInstruction> Transpile(int id, IEnumerable<CodeInstruction> input, ILGenerator gen) {
            ILHook hook;
            lock (hooks) if (!hooks.TryGetValue(id, out hook)) return input;
            return hook.Apply(input.ToList(), gen);
        }

        // Harmony's list (less other hooks' insertions) matches Cecil's original list 1:1, short branches made long.
        List<CodeInstruction> Apply(List<CodeInstruction> input, ILGenerator gen) {
            var orig = context.OriginalInstrs;
            var map = new Dictionary<Cecil.Instruction, CodeInstruction>();
            var foreign = new Dictionary<Cecil.Instruction, List<CodeInstruction>>(); // other hooks' code before an original
            var pending = new List<CodeInstruction>();
            int k = 0;
            foreach (var ci in input) {
                if (emitted.TryGetValue(ci, out _)) { pending.Add(ci); continue; }
                // MonoMod edits the body it reads with Cecil and needs no such match. Here
                // Harmony's instruction list must line up with Cecil's one for one, and any
                // difference throws instead of applying the hook.
                if (k >= orig.Length || Norm(ci.opcode.Name) != Norm(orig[k].OpCode.Name))
                    throw new InvalidOperationException($"ILHook: Harmony's IL of {Method} differs from Cecil's at {k}: {ci.opcode} vs {(k < orig.Length ? orig[k].OpCode.Name : "end")}");
                map[orig[k]] = ci;
                if (pending.Count > 0) { foreign[orig[k]] = pending; pending = new(); }
                k++;
            }
            if (k != orig.Length) throw new InvalidOperationException($"ILHook: Harmony's IL of {Method} is shorter than Cecil's ({k} < {orig.Length})");

            var output = new List<CodeInstruction>();
            var branches = new List<(CodeInstruction, Cecil.Instruction)>();
            foreach (var instr in context.Instrs) {
                if (map.TryGetValue(instr, out var ci)) {
                    if (foreign.TryGetValue(instr, out var f)) output.AddRange(f);
                    output.Add(ci);
                    continue;
                }
                int start = output.Count;
                if (delegateIds.TryGetValue(instr, out int d)) {
                    var invoke = (MethodInfo)instr.Operand;
                    var locals = invoke.GetParameters().Select(p => gen.DeclareLocal(p.ParameterType)).ToArray();
                    for (int i = locals.Length - 1; i >= 0; i--) output.Add(new CodeInstruction(OpCodes.Stloc, locals[i]));
                    output.Add(new CodeInstruction(OpCodes.Ldc_I4, d));
                    output.Add(new CodeInstruction(OpCodes.Call, typeof(ILHook).GetMethod(nameof(GetDelegate))));
                    output.Add(new CodeInstruction(OpCodes.Castclass, invoke.DeclaringType));
                    output.AddRange(locals.Select(l => new CodeInstruction(OpCodes.Ldloc, l)));
                    output.Add(new CodeInstruction(OpCodes.Callvirt, invoke));
                } else {
                    var code = new CodeInstruction(opcodes[instr.OpCode.Value], instr.Operand);
                    if (instr.Operand is Cecil.Instruction target) branches.Add((code, target));
                    output.Add(code);
                }
                map[instr] = output[start];
                for (int i = start; i < output.Count; i++) emitted.AddOrUpdate(output[i], null);
            }
            output.AddRange(pending);
            foreach (var (code, target) in branches) {
                var label = gen.DefineLabel();
                map[target].labels.Add(label);
                code.operand = label;
            }
            foreach (var (target, taker) in context.LabelTakers) {
                map[taker].labels.AddRange(map[target].labels);
                map[target].labels.Clear();
            }
            return output;
        }

        static string Norm(string name) => name.EndsWith(".s") ? name[..^2] : name;
    }
}
