// Stand-in for MonoMod (the chains behind On.* hook events), written for this project from its callers only.
//
// Example:
//   namespace On.Celeste { public static class Player {
//       public delegate void orig_Update(global::Celeste.Player self);
//       public delegate void hook_Update(orig_Update orig, global::Celeste.Player self);
//       public static readonly HookList<orig_Update> UpdateHooks = new();
//       public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }
//   }}
//   // in the stand-in game class:
//   public override void Update() => On.Celeste.Player.UpdateHooks.Chain(s => s.orig_Update())(this);
//
// The hook added last runs first; each hook's orig runs the one added before it, and the first
// hook's orig is the body. Chain may be called every frame: with no hooks it returns body itself,
// and for the same body and hooks it returns the cached chain; a new body (a capturing lambda)
// costs one small delegate per hook, no compiling.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace On {
    public sealed class HookList<TOrig> where TOrig : Delegate {
        // Per hook delegate type: (hook, inner) => (args) => hook(inner, args)
        static readonly ConcurrentDictionary<Type, Func<Delegate, TOrig, TOrig>> wrappers = new();
        readonly List<(Delegate hook, Func<Delegate, TOrig, TOrig> wrap)> hooks = new();
        (Delegate, Func<Delegate, TOrig, TOrig>)[] snapshot = Array.Empty<(Delegate, Func<Delegate, TOrig, TOrig>)>();
        Tuple<object, TOrig, TOrig> cache; // (snapshot, body, chain), replaced as a whole

        public int Count => snapshot.Length;

        public void Add(Delegate hook) {
            if (hook == null) return;
            var wrap = wrappers.GetOrAdd(hook.GetType(), MakeWrapper);
            lock (hooks) { hooks.Add((hook, wrap)); Changed(); }
        }

        public void Remove(Delegate hook) {
            if (hook == null) return;
            lock (hooks) {
                int i = hooks.FindLastIndex(h => h.hook.Equals(hook));
                if (i >= 0) { hooks.RemoveAt(i); Changed(); }
            }
        }

        void Changed() => snapshot = hooks.ToArray();

        public TOrig Chain(TOrig body) {
            var hs = snapshot;
            if (hs.Length == 0) return body;
            var c = cache;
            if (c != null && c.Item1 == hs && ReferenceEquals(c.Item2, body)) return c.Item3;
            TOrig chain = body;
            foreach (var (hook, wrap) in hs) chain = wrap(hook, chain);
            cache = Tuple.Create<object, TOrig, TOrig>(hs, body, chain);
            return chain;
        }

        static Func<Delegate, TOrig, TOrig> MakeWrapper(Type hookType) {
            var invoke = typeof(TOrig).GetMethod("Invoke");
            var args = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var hook = Expression.Parameter(typeof(Delegate), "hook");
            var inner = Expression.Parameter(typeof(TOrig), "orig");
            var call = Expression.Invoke(Expression.Convert(hook, hookType), args.Prepend<Expression>(inner));
            if (call.Type != invoke.ReturnType)
                throw new ArgumentException($"HookList<{typeof(TOrig).Name}>: hook {hookType} must return {invoke.ReturnType}");
            return Expression.Lambda<Func<Delegate, TOrig, TOrig>>(Expression.Lambda<TOrig>(call, args), hook, inner).Compile();
        }
    }
}
