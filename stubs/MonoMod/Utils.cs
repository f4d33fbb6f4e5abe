// Stand-in for MonoMod (DynamicData), written for this project from its callers only.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MonoMod {
    // Only so that `using MonoMod;` compiles.
    internal static class Namespace { }
}

namespace MonoMod.Utils {
    // Reads and writes an object's instance fields and properties by name, public or not;
    // names that match no member are kept in a side table attached to the object.
    public class DynamicData {
        static readonly ConditionalWeakTable<object, Dictionary<string, object>> extra = new();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        public object Target { get; }
        DynamicData(object target) { Target = target; }
        public static DynamicData For(object obj) => new(obj);

        MemberInfo Find(string name) {
            for (var t = Target.GetType(); t != null; t = t.BaseType) {
                if (t.GetField(name, Flags) is { } f) return f;
                if (t.GetProperty(name, Flags) is { } p && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        public object Get(string name) => Find(name) switch {
            FieldInfo f => f.GetValue(Target),
            PropertyInfo p when p.CanRead => p.GetValue(Target),
            null when extra.TryGetValue(Target, out var d) && d.TryGetValue(name, out var v) => v,
            _ => null,
        };

        public void Set(string name, object value) {
            switch (Find(name)) {
                case FieldInfo f: f.SetValue(Target, value); break;
                case PropertyInfo p when p.CanWrite: p.SetValue(Target, value); break;
                case null: extra.GetOrCreateValue(Target)[name] = value; break;
            }
        }
    }
}
