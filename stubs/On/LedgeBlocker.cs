// Stand-in for MonoMod's generated hooks of the game's LedgeBlocker class (written for this project from the mod's callers).
namespace On.Celeste {
    public static class LedgeBlocker {
        public delegate bool orig_HopBlockCheck(global::Celeste.LedgeBlocker self, global::Celeste.Player player);
        public delegate bool hook_HopBlockCheck(orig_HopBlockCheck orig, global::Celeste.LedgeBlocker self, global::Celeste.Player player);
        public static readonly HookList<orig_HopBlockCheck> HopBlockCheckHooks = new();
        public static event hook_HopBlockCheck HopBlockCheck { add => HopBlockCheckHooks.Add(value); remove => HopBlockCheckHooks.Remove(value); }
    }
}
