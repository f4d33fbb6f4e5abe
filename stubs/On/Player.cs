// Stand-in for the loader's On.Celeste.Player hooks (written for this project from the mod's callers).
using Microsoft.Xna.Framework;

namespace On.Celeste {
    public static class Player {
        public delegate void orig_Update(global::Celeste.Player self);
        public delegate void hook_Update(orig_Update orig, global::Celeste.Player self);
        /// <summary>
        /// In MonoMod's generated hooks, adding a handler detours the game's Player.Update through
        /// HookEndpointManager. In this stub it is put into this public list, which the generated
        /// class does not have. The same holds for every event below.
        /// </summary>
        public static readonly HookList<orig_Update> UpdateHooks = new();
        public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }

        public delegate void orig_DashBegin(global::Celeste.Player self);
        public delegate void hook_DashBegin(orig_DashBegin orig, global::Celeste.Player self);
        public static readonly HookList<orig_DashBegin> DashBeginHooks = new();
        public static event hook_DashBegin DashBegin { add => DashBeginHooks.Add(value); remove => DashBeginHooks.Remove(value); }

        public delegate void orig_DashEnd(global::Celeste.Player self);
        public delegate void hook_DashEnd(orig_DashEnd orig, global::Celeste.Player self);
        public static readonly HookList<orig_DashEnd> DashEndHooks = new();
        public static event hook_DashEnd DashEnd { add => DashEndHooks.Add(value); remove => DashEndHooks.Remove(value); }

        public delegate void orig_Bounce(global::Celeste.Player self, float fromY);
        public delegate void hook_Bounce(orig_Bounce orig, global::Celeste.Player self, float fromY);
        public static readonly HookList<orig_Bounce> BounceHooks = new();
        public static event hook_Bounce Bounce { add => BounceHooks.Add(value); remove => BounceHooks.Remove(value); }

        public delegate bool orig_SideBounce(global::Celeste.Player self, int dir, float fromX, float fromY);
        public delegate bool hook_SideBounce(orig_SideBounce orig, global::Celeste.Player self, int dir, float fromX, float fromY);
        public static readonly HookList<orig_SideBounce> SideBounceHooks = new();
        public static event hook_SideBounce SideBounce { add => SideBounceHooks.Add(value); remove => SideBounceHooks.Remove(value); }

        public delegate void orig_SuperBounce(global::Celeste.Player self, float fromY);
        public delegate void hook_SuperBounce(orig_SuperBounce orig, global::Celeste.Player self, float fromY);
        public static readonly HookList<orig_SuperBounce> SuperBounceHooks = new();
        public static event hook_SuperBounce SuperBounce { add => SuperBounceHooks.Add(value); remove => SuperBounceHooks.Remove(value); }

        public delegate void orig_SuperJump(global::Celeste.Player self);
        public delegate void hook_SuperJump(orig_SuperJump orig, global::Celeste.Player self);
        public static readonly HookList<orig_SuperJump> SuperJumpHooks = new();
        public static event hook_SuperJump SuperJump { add => SuperJumpHooks.Add(value); remove => SuperJumpHooks.Remove(value); }

        public delegate void orig_SuperWallJump(global::Celeste.Player self, int dir);
        public delegate void hook_SuperWallJump(orig_SuperWallJump orig, global::Celeste.Player self, int dir);
        public static readonly HookList<orig_SuperWallJump> SuperWallJumpHooks = new();
        public static event hook_SuperWallJump SuperWallJump { add => SuperWallJumpHooks.Add(value); remove => SuperWallJumpHooks.Remove(value); }

        public delegate void orig_BoostBegin(global::Celeste.Player self);
        public delegate void hook_BoostBegin(orig_BoostBegin orig, global::Celeste.Player self);
        public static readonly HookList<orig_BoostBegin> BoostBeginHooks = new();
        public static event hook_BoostBegin BoostBegin { add => BoostBeginHooks.Add(value); remove => BoostBeginHooks.Remove(value); }

        public delegate void orig_DreamDashBegin(global::Celeste.Player self);
        public delegate void hook_DreamDashBegin(orig_DreamDashBegin orig, global::Celeste.Player self);
        public static readonly HookList<orig_DreamDashBegin> DreamDashBeginHooks = new();
        public static event hook_DreamDashBegin DreamDashBegin { add => DreamDashBeginHooks.Add(value); remove => DreamDashBeginHooks.Remove(value); }

        public delegate void orig_StartCassetteFly(global::Celeste.Player self, Vector2 target, Vector2 control);
        public delegate void hook_StartCassetteFly(orig_StartCassetteFly orig, global::Celeste.Player self, Vector2 target, Vector2 control);
        public static readonly HookList<orig_StartCassetteFly> StartCassetteFlyHooks = new();
        public static event hook_StartCassetteFly StartCassetteFly { add => StartCassetteFlyHooks.Add(value); remove => StartCassetteFlyHooks.Remove(value); }
    }
}
