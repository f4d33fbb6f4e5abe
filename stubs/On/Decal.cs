// Stand-in for MonoMod's hook events on the game's decal (written for this project from the mod's subscriptions).
using Microsoft.Xna.Framework;

namespace On.Celeste {
    public static class Decal {
        public delegate void orig_MakeBanner(global::Celeste.Decal self, float speed, float amplitude, int sliceSize, float sliceSinIncrement, bool easeDown, float offset, bool onlyIfWindy);
        public delegate void hook_MakeBanner(orig_MakeBanner orig, global::Celeste.Decal self, float speed, float amplitude, int sliceSize, float sliceSinIncrement, bool easeDown, float offset, bool onlyIfWindy);
        public static readonly HookList<orig_MakeBanner> MakeBannerHooks = new();
        public static event hook_MakeBanner MakeBanner { add => MakeBannerHooks.Add(value); remove => MakeBannerHooks.Remove(value); }

        public delegate void orig_MakeAnimation(global::Celeste.Decal self, int[] frames);
        public delegate void hook_MakeAnimation(orig_MakeAnimation orig, global::Celeste.Decal self, int[] frames);
        public static readonly HookList<orig_MakeAnimation> MakeAnimationHooks = new();
        public static event hook_MakeAnimation MakeAnimation { add => MakeAnimationHooks.Add(value); remove => MakeAnimationHooks.Remove(value); }

        public delegate void orig_MakeFlagSwap(global::Celeste.Decal self, string flag, string offPath, string onPath);
        public delegate void hook_MakeFlagSwap(orig_MakeFlagSwap orig, global::Celeste.Decal self, string flag, string offPath, string onPath);
        public static readonly HookList<orig_MakeFlagSwap> MakeFlagSwapHooks = new();
        public static event hook_MakeFlagSwap MakeFlagSwap { add => MakeFlagSwapHooks.Add(value); remove => MakeFlagSwapHooks.Remove(value); }

        public delegate void orig_MakeMirror_string_bool(global::Celeste.Decal self, string path, bool keepOffsetsClose);
        public delegate void hook_MakeMirror_string_bool(orig_MakeMirror_string_bool orig, global::Celeste.Decal self, string path, bool keepOffsetsClose);
        public static readonly HookList<orig_MakeMirror_string_bool> MakeMirror_string_boolHooks = new();
        public static event hook_MakeMirror_string_bool MakeMirror_string_bool { add => MakeMirror_string_boolHooks.Add(value); remove => MakeMirror_string_boolHooks.Remove(value); }

        public delegate void orig_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array(global::Celeste.Decal self, int hideRange, int showRange, int[] idleFrames, int[] hiddenFrames, int[] showFrames, int[] hideFrames);
        public delegate void hook_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array(orig_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array orig, global::Celeste.Decal self, int hideRange, int showRange, int[] idleFrames, int[] hiddenFrames, int[] showFrames, int[] hideFrames);
        public static readonly HookList<orig_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array> MakeScaredAnimationHooks = new();
        public static event hook_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array { add => MakeScaredAnimationHooks.Add(value); remove => MakeScaredAnimationHooks.Remove(value); }

        public delegate void orig_MakeSolid_float_float_float_float_int_bool_bool(global::Celeste.Decal self, float x, float y, float w, float h, int surfaceSoundIndex, bool blockWaterfalls, bool safe);
        public delegate void hook_MakeSolid_float_float_float_float_int_bool_bool(orig_MakeSolid_float_float_float_float_int_bool_bool orig, global::Celeste.Decal self, float x, float y, float w, float h, int surfaceSoundIndex, bool blockWaterfalls, bool safe);
        public static readonly HookList<orig_MakeSolid_float_float_float_float_int_bool_bool> MakeSolidHooks = new();
        public static event hook_MakeSolid_float_float_float_float_int_bool_bool MakeSolid_float_float_float_float_int_bool_bool { add => MakeSolidHooks.Add(value); remove => MakeSolidHooks.Remove(value); }

        public delegate void orig_MakeStaticMover(global::Celeste.Decal self, int x, int y, int w, int h, bool jumpthrus);
        public delegate void hook_MakeStaticMover(orig_MakeStaticMover orig, global::Celeste.Decal self, int x, int y, int w, int h, bool jumpthrus);
        public static readonly HookList<orig_MakeStaticMover> MakeStaticMoverHooks = new();
        public static event hook_MakeStaticMover MakeStaticMover { add => MakeStaticMoverHooks.Add(value); remove => MakeStaticMoverHooks.Remove(value); }

        public delegate void orig_CreateSmoke(global::Celeste.Decal self, Vector2 offset, bool inbg);
        public delegate void hook_CreateSmoke(orig_CreateSmoke orig, global::Celeste.Decal self, Vector2 offset, bool inbg);
        public static readonly HookList<orig_CreateSmoke> CreateSmokeHooks = new();
        public static event hook_CreateSmoke CreateSmoke { add => CreateSmokeHooks.Add(value); remove => CreateSmokeHooks.Remove(value); }
    }
}
