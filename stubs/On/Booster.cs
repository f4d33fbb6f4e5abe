// Stand-in for MonoMod's generated hooks of the game's Booster class (written for this project from the mod's callers).
using System.Collections;
using Microsoft.Xna.Framework;

namespace On.Celeste {
    public static class Booster {
        public delegate void orig_AppearParticles(global::Celeste.Booster self);
        public delegate void hook_AppearParticles(orig_AppearParticles orig, global::Celeste.Booster self);
        public static readonly HookList<orig_AppearParticles> AppearParticlesHooks = new();
        public static event hook_AppearParticles AppearParticles { add => AppearParticlesHooks.Add(value); remove => AppearParticlesHooks.Remove(value); }

        public delegate IEnumerator orig_BoostRoutine(global::Celeste.Booster self, global::Celeste.Player player, Vector2 dir);
        public delegate IEnumerator hook_BoostRoutine(orig_BoostRoutine orig, global::Celeste.Booster self, global::Celeste.Player player, Vector2 dir);
        public static readonly HookList<orig_BoostRoutine> BoostRoutineHooks = new();
        public static event hook_BoostRoutine BoostRoutine { add => BoostRoutineHooks.Add(value); remove => BoostRoutineHooks.Remove(value); }

        public delegate void orig_OnPlayer(global::Celeste.Booster self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Booster self, global::Celeste.Player player);
        public static readonly HookList<orig_OnPlayer> OnPlayerHooks = new();
        public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }

        public delegate void orig_PlayerBoosted(global::Celeste.Booster self, global::Celeste.Player player, Vector2 direction);
        public delegate void hook_PlayerBoosted(orig_PlayerBoosted orig, global::Celeste.Booster self, global::Celeste.Player player, Vector2 direction);
        public static readonly HookList<orig_PlayerBoosted> PlayerBoostedHooks = new();
        public static event hook_PlayerBoosted PlayerBoosted { add => PlayerBoostedHooks.Add(value); remove => PlayerBoostedHooks.Remove(value); }

        public delegate void orig_PlayerReleased(global::Celeste.Booster self);
        public delegate void hook_PlayerReleased(orig_PlayerReleased orig, global::Celeste.Booster self);
        public static readonly HookList<orig_PlayerReleased> PlayerReleasedHooks = new();
        public static event hook_PlayerReleased PlayerReleased { add => PlayerReleasedHooks.Add(value); remove => PlayerReleasedHooks.Remove(value); }

        public delegate void orig_Respawn(global::Celeste.Booster self);
        public delegate void hook_Respawn(orig_Respawn orig, global::Celeste.Booster self);
        public static readonly HookList<orig_Respawn> RespawnHooks = new();
        public static event hook_Respawn Respawn { add => RespawnHooks.Add(value); remove => RespawnHooks.Remove(value); }

        public delegate void orig_Update(global::Celeste.Booster self);
        public delegate void hook_Update(orig_Update orig, global::Celeste.Booster self);
        public static readonly HookList<orig_Update> UpdateHooks = new();
        public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }
    }
}
