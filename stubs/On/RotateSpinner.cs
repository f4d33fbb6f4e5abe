// Stand-in for MonoMod's generated hooks of the game's RotateSpinner class (written for this project from the mod's callers).
namespace On.Celeste {
    public static class RotateSpinner {
        public delegate void orig_OnPlayer(global::Celeste.RotateSpinner self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.RotateSpinner self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer> OnPlayerHooks = new();
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
    }
}
