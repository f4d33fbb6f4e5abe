// Stand-in for MonoMod's generated hooks of the game's Audio class (written for this project from the mod's callers).
using FMOD.Studio;
using Microsoft.Xna.Framework;

namespace On.Celeste {
    public static class Audio {
        public delegate EventInstance orig_Play_string(string path);
        public delegate EventInstance hook_Play_string(orig_Play_string orig, string path);
        public static readonly HookList<orig_Play_string> Play_stringHooks = new();
        /// <summary>
        /// In MonoMod, adding a handler detours the game's method. Here the accessors only hand the
        /// delegate to the HookList.
        /// </summary>
        public static event hook_Play_string Play_string { add => Play_stringHooks.Add(value); remove => Play_stringHooks.Remove(value); }

        public delegate EventInstance orig_Play_string_string_float(string path, string param, float value);
        public delegate EventInstance hook_Play_string_string_float(orig_Play_string_string_float orig, string path, string param, float value);
        public static readonly HookList<orig_Play_string_string_float> Play_string_string_floatHooks = new();
        public static event hook_Play_string_string_float Play_string_string_float { add => Play_string_string_floatHooks.Add(value); remove => Play_string_string_floatHooks.Remove(value); }

        public delegate EventInstance orig_Play_string_Vector2(string path, Vector2 position);
        public delegate EventInstance hook_Play_string_Vector2(orig_Play_string_Vector2 orig, string path, Vector2 position);
        public static readonly HookList<orig_Play_string_Vector2> Play_string_Vector2Hooks = new();
        public static event hook_Play_string_Vector2 Play_string_Vector2 { add => Play_string_Vector2Hooks.Add(value); remove => Play_string_Vector2Hooks.Remove(value); }

        public delegate EventInstance orig_Play_string_Vector2_string_float(string path, Vector2 position, string param, float value);
        public delegate EventInstance hook_Play_string_Vector2_string_float(orig_Play_string_Vector2_string_float orig, string path, Vector2 position, string param, float value);
        public static readonly HookList<orig_Play_string_Vector2_string_float> Play_string_Vector2_string_floatHooks = new();
        public static event hook_Play_string_Vector2_string_float Play_string_Vector2_string_float { add => Play_string_Vector2_string_floatHooks.Add(value); remove => Play_string_Vector2_string_floatHooks.Remove(value); }

        public delegate EventInstance orig_Play_string_Vector2_string_float_string_float(string path, Vector2 position, string param, float value, string param2, float value2);
        public delegate EventInstance hook_Play_string_Vector2_string_float_string_float(orig_Play_string_Vector2_string_float_string_float orig, string path, Vector2 position, string param, float value, string param2, float value2);
        public static readonly HookList<orig_Play_string_Vector2_string_float_string_float> Play_string_Vector2_string_float_string_floatHooks = new();
        public static event hook_Play_string_Vector2_string_float_string_float Play_string_Vector2_string_float_string_float { add => Play_string_Vector2_string_float_string_floatHooks.Add(value); remove => Play_string_Vector2_string_float_string_floatHooks.Remove(value); }
    }
}
