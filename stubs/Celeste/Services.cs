// Stand-in for the game's services (written for this project from the mod's callers): audio,
// trails, the graphics atlas, screen wipes, backdrops, the formation backdrop and particles.
// Sounds and trails are printed; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public static class Audio {
        // Each overload runs its own hook chain (On.Celeste.Audio) ending in the play itself.
        public static EventInstance Play(string path) =>
            On.Celeste.Audio.Play_stringHooks.Chain(p => Played(p))(path);
        public static EventInstance Play(string path, string param, float value) =>
            On.Celeste.Audio.Play_string_string_floatHooks.Chain((p, a, v) => Played(p))(path, param, value);
        public static EventInstance Play(string path, Vector2 position) =>
            On.Celeste.Audio.Play_string_Vector2Hooks.Chain((p, at) => Played(p))(path, position);
        public static EventInstance Play(string path, Vector2 position, string param, float value) =>
            On.Celeste.Audio.Play_string_Vector2_string_floatHooks.Chain((p, at, a, v) => Played(p))(path, position, param, value);
        public static EventInstance Play(string path, Vector2 position, string param, float value, string param2, float value2) =>
            On.Celeste.Audio.Play_string_Vector2_string_float_string_floatHooks.Chain((p, at, a, v, a2, v2) => Played(p))(path, position, param, value, param2, value2);

        /// <summary>
        /// A new handle comes back for any path, even an empty one; the game returns null when it
        /// finds no such event.
        /// </summary>
        private static EventInstance Played(string path) {
            Console.WriteLine($"[audio] {path}");
            return new EventInstance(path);
        }
    }

    public static class TrailManager {
        // The last trail added, as printed: "TYPE RRGGBBAA".
        public static string Last;
        public static void Add(Entity entity, Color color, float duration = 1f) =>
            On.Celeste.TrailManager.Add_Entity_Color_floatHooks.Chain((e, c, d) => Added(e, c))(entity, color, duration);
        public static void Add(Entity entity, Color color, float duration, bool frozenUpdate, bool useRawDeltaTime) =>
            On.Celeste.TrailManager.Add_Entity_Color_float_bool_boolHooks.Chain((e, c, d, f, r) => Added(e, c))(entity, color, duration, frozenUpdate, useRawDeltaTime);
        public static void Add(Entity entity, Vector2 scale, Color color, float duration = 1f) =>
            On.Celeste.TrailManager.Add_Entity_Vector2_Color_floatHooks.Chain((e, s, c, d) => Added(e, c))(entity, scale, color, duration);

        /// <summary>
        /// Duration and the update flags are ignored and no snapshot of the entity is made; only
        /// its type and the colour are kept.
        /// </summary>
        private static void Added(Entity entity, Color color) {
            Last = $"{entity.GetType().FullName} {Dump.Hex(color)}";
            Console.WriteLine($"[trail] {Last}");
        }
    }

    public static class GFX {
        private static Atlas game;
        public static Atlas Game {
            // The atlas is built on first use from the mod's own folder, with a null path when no
            // folder is found; the game loads its gameplay atlas at startup.
            get => game ??= new Atlas(Mod.Everest.Content.Root == null ? null : Path.Combine(Mod.Everest.Content.Root, "Graphics", "Atlases", "Gameplay"));
        }
        /// <summary>
        /// The body is empty, so nothing is drawn, unlike the game, which renders the vertices.
        /// </summary>
        public static void DrawVertices<T>(Matrix matrix, T[] vertices, int vertexCount) where T : struct { }
    }

    // A wipe says its type when it starts; the level waits Duration, then calls onComplete.
    public abstract class ScreenWipe {
        public float Percent, Duration = 0.5f;
        public Action OnComplete;
        /// <summary>
        /// wipeIn is ignored here; in the game it decides whether the wipe closes or opens the
        /// screen.
        /// </summary>
        public ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null) {
            OnComplete = onComplete;
            Console.WriteLine($"[wipe] {GetType().FullName}");
            if (scene is Level level) level.Wipe = this;
        }
        public virtual void Update(Scene scene) {
            if (Percent >= 1f) return;
            Percent = Calc.Approach(Percent, 1f, Engine.DeltaTime / Duration);
            if (Percent >= 1f) OnComplete?.Invoke();
        }
    }

    public class AngledWipe : ScreenWipe {
        public AngledWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
    }

    public class CurtainWipe : ScreenWipe {
        public CurtainWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
    }

    public abstract class Backdrop {
        public bool Visible = true, UseSpritebatch = true;
        public string OnlyIfFlag, OnlyIfNotFlag;
        public Vector2 Position, Scroll = Vector2.One;
        public Color Color = Color.White;
        /// <summary>
        /// Only the two flags count here; the game's test also checks the rooms the backdrop is
        /// limited to or excluded from.
        /// </summary>
        public virtual bool IsVisible(Level level) =>
            (string.IsNullOrEmpty(OnlyIfFlag) || level.Session.GetFlag(OnlyIfFlag)) &&
            (string.IsNullOrEmpty(OnlyIfNotFlag) || !level.Session.GetFlag(OnlyIfNotFlag));
        public virtual void Update(Scene scene) { }
        public virtual void Render(Scene scene) { }
    }

    public class BackdropRenderer {
        public List<Backdrop> Backdrops = new();
        public void Update(Scene scene) { foreach (var b in Backdrops.ToArray()) b.Update(scene); }
    }

    // The dimmed overlay the level shows while something takes over the screen.
    public class FormationBackdrop {
        public bool Display;
        public float Alpha = 0.7f;
    }

    public static class ParticleTypes {
        public static ParticleType Dust = new() { Color = Color.White, Color2 = Color.Gray };
        public static ParticleType SparkyDust = new() { Color = Color.White, Color2 = Color.Yellow };
        public static ParticleType Chimney = new() { Color = Color.Gray, Color2 = Color.DarkGray };
    }

    // The game's entities whose only use here is a particle type the mod names.
    public static class SwitchGate { public static ParticleType P_Behind = new() { Color = Color.White }; }
    public static class Strawberry {
        public static ParticleType P_WingsBurst = new() { Color = Color.White }, P_Glow = new() { Color = Color.Red },
            P_GhostGlow = new() { Color = Color.LightBlue }, P_GoldGlow = new() { Color = Color.Gold }, P_MoonGlow = new() { Color = Color.Cyan };
    }
    public static class Cloud { public static ParticleType P_Cloud = new() { Color = Color.White }, P_FragileCloud = new() { Color = Color.Pink }; }
    public static class Key { public static ParticleType P_Shimmer = new() { Color = Color.Gold }, P_Insert = new() { Color = Color.Gold }, P_Collect = new() { Color = Color.Gold }; }
    public static class CrystalDebris { public static ParticleType P_Dust = new() { Color = Color.White }; }
    public static class Bumper {
        public static ParticleType P_Ambience = new() { Color = Color.Cyan }, P_Launch = new() { Color = Color.Cyan },
            P_FireAmbience = new() { Color = Color.OrangeRed }, P_FireHit = new() { Color = Color.OrangeRed };
    }
    public static class FallingBlock { public static ParticleType P_FallDustB = new() { Color = Color.Gray }, P_LandDust = new() { Color = Color.Gray }; }
    public static class BirdNPC { public static ParticleType P_Feather = new() { Color = Color.DarkBlue }; }
    public static class FlingBird { public static ParticleType P_Feather = new() { Color = Color.DarkBlue }; }
    public static class FireBall {
        public static ParticleType P_FireTrail = new() { Color = Color.OrangeRed }, P_IceTrail = new() { Color = Color.LightBlue }, P_IceBreak = new() { Color = Color.LightBlue };
    }
    public static class BladeTrackSpinner { public static ParticleType P_Trail = new() { Color = Color.Gray }; }
    public static class CrushBlock {
        public static ParticleType P_Activate = new() { Color = Color.Gray }, P_Crushing = new() { Color = Color.Gray }, P_Impact = new() { Color = Color.Gray };
    }
    public static class Water { public static ParticleType P_Splash = new() { Color = Color.LightBlue }; }
    public static class WaterInteraction { public static ParticleType P_Drip = new() { Color = Color.LightBlue }; }
    public static class Glider {
        public static ParticleType P_Glide = new() { Color = Color.LightBlue }, P_Glow = new() { Color = Color.LightBlue },
            P_GlideUp = new() { Color = Color.LightBlue }, P_Platform = new() { Color = Color.LightBlue }, P_Expand = new() { Color = Color.LightBlue };
    }
    public static class ZipMover { public static ParticleType P_Sparks = new() { Color = Color.Yellow }, P_Scrape = new() { Color = Color.Gray }; }
    public static class CrumblePlatform { public static ParticleType P_Crumble = new() { Color = Color.Gray }; }
    public static class MoveBlock {
        public static ParticleType P_Activate = new() { Color = Color.Gray }, P_Break = new() { Color = Color.Gray }, P_Move = new() { Color = Color.Gray };
    }
    public static class HeartGem {
        public static ParticleType P_BlueShine = new() { Color = Color.Blue }, P_RedShine = new() { Color = Color.Red },
            P_GoldShine = new() { Color = Color.Gold }, P_FakeShine = new() { Color = Color.Blue };
    }
}

namespace Monocle {
    public class ParticleType {
        public Color Color = Color.White, Color2 = Color.White;
        public float LifeMin = 0.5f, LifeMax = 1f;
        public ParticleType() { }
        /// <summary>
        /// Only these four fields are copied; the game's copy carries the type's other settings
        /// too.
        /// </summary>
        public ParticleType(ParticleType copy) { Color = copy.Color; Color2 = copy.Color2; LifeMin = copy.LifeMin; LifeMax = copy.LifeMax; }
    }

    // Particles are not drawn; the system counts what it emitted and keeps the last type and colour.
    public class ParticleSystem {
        public int Emitted;
        public ParticleType LastType;
        public Color LastColor;

        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) => Emit(type, amount, position, positionRange, type.Color, 0f);
        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, Color color, float direction) {
            Emitted += amount; LastType = type; LastColor = color;
        }
    }
}
