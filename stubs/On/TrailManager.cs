// Stand-in for MonoMod's generated hooks of the game's TrailManager (written for this project from the mod's callers).
using Microsoft.Xna.Framework;
using Monocle;

namespace On.Celeste {
    public static class TrailManager {
        public delegate void orig_Add_Entity_Color_float(Entity entity, Color color, float duration);
        public delegate void hook_Add_Entity_Color_float(orig_Add_Entity_Color_float orig, Entity entity, Color color, float duration);
        /// <summary>
        /// As in the Player stub, adding a handler puts it into this list, where the generated hook
        /// would detour the game's TrailManager.Add through HookEndpointManager.
        /// </summary>
        public static readonly HookList<orig_Add_Entity_Color_float> Add_Entity_Color_floatHooks = new();
        public static event hook_Add_Entity_Color_float Add_Entity_Color_float { add => Add_Entity_Color_floatHooks.Add(value); remove => Add_Entity_Color_floatHooks.Remove(value); }

        public delegate void orig_Add_Entity_Color_float_bool_bool(Entity entity, Color color, float duration, bool frozenUpdate, bool useRawDeltaTime);
        public delegate void hook_Add_Entity_Color_float_bool_bool(orig_Add_Entity_Color_float_bool_bool orig, Entity entity, Color color, float duration, bool frozenUpdate, bool useRawDeltaTime);
        public static readonly HookList<orig_Add_Entity_Color_float_bool_bool> Add_Entity_Color_float_bool_boolHooks = new();
        public static event hook_Add_Entity_Color_float_bool_bool Add_Entity_Color_float_bool_bool { add => Add_Entity_Color_float_bool_boolHooks.Add(value); remove => Add_Entity_Color_float_bool_boolHooks.Remove(value); }

        public delegate void orig_Add_Entity_Vector2_Color_float(Entity entity, Vector2 scale, Color color, float duration);
        public delegate void hook_Add_Entity_Vector2_Color_float(orig_Add_Entity_Vector2_Color_float orig, Entity entity, Vector2 scale, Color color, float duration);
        public static readonly HookList<orig_Add_Entity_Vector2_Color_float> Add_Entity_Vector2_Color_floatHooks = new();
        public static event hook_Add_Entity_Vector2_Color_float Add_Entity_Vector2_Color_float { add => Add_Entity_Vector2_Color_floatHooks.Add(value); remove => Add_Entity_Vector2_Color_floatHooks.Remove(value); }
    }
}
