// Stand-in for the game's decal entity (written for this project from the mod's callers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    [Tracked]
    public class Decal : Entity {
        // A record of one Make method's call: what the dump shows of the game's decal behaviours.
        public class MakeCall : Component {
            public string Method, Args;
            public MakeCall(string method, string args) : base(false, false) { Method = method; Args = args; }
        }

        // The same texture name gives the same frame list, so decals of one texture share it
        // (the mod's global decals compare textures by reference).
        private static readonly Dictionary<string, List<MTexture>> frameLists = new();

        public string Name;                 // "decals/" + texture name without extension
        public List<MTexture> textures;
        public float frame;
        public bool animated = true;
        public float AnimationSpeed = 12f;  // frames a second
        public Vector2 scale;
        public Vector2 Scale { get => scale; set => scale = value; }
        public float Rotation;              // radians
        public Color Color;
        public Component image;
        public Solid solid;
        public int depth => Depth;

        public Decal(string texture, Vector2 position, Vector2 scale, int depth)
            : this(texture, position, scale, depth, 0f, Color.White) { }

        // rotation in degrees (as the map stores it).
        public Decal(string texture, Vector2 position, Vector2 scale, int depth, float rotation, Color color) : base(position) {
            texture = (texture ?? "").Replace('\\', '/');
            if (Path.HasExtension(texture)) texture = Path.ChangeExtension(texture, null);
            Name = "decals/" + texture;
            textures = Frames(Name);
            this.scale = scale;
            Depth = depth;
            Rotation = Calc.ToRad(rotation);
            Color = color;
        }

        public static List<MTexture> Frames(string name) {
            if (frameLists.TryGetValue(name, out var list)) return list;
            list = GFX.Game.GetAtlasSubtextures(name);
            if (list.Count == 0) list.Add(GFX.Game[name]);
            return frameLists[name] = list;
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            Mod.DecalRegistry.ApplyTo(this);
        }

        public override void Update() {
            if (animated && textures.Count > 1) {
                frame += AnimationSpeed * Engine.DeltaTime;
                frame %= textures.Count;
                if (frame < 0) frame += textures.Count;
            }
            base.Update();
        }

        private void Record(string method, FormattableString args) => Add(new MakeCall(method, FormattableString.Invariant(args)));
        private static string Csv(int[] a) => a == null ? "null" : string.Join(",", a);

        public void RandomizeStartingFrame() => frame = Calc.Random.Next(textures.Count);
        /// <summary>
        /// In the game MakeFloaty and MakeOverlay change how the decal moves or is drawn; this stub
        /// only records the call.
        /// </summary>
        public void MakeFloaty() => Record("MakeFloaty", $"");
        public void MakeOverlay() => Record("MakeOverlay", $"");

        // Hooked methods: each runs the subscribed hooks as a chain ending in its body.
        public void MakeBanner(float speed, float amplitude, int sliceSize, float sliceSinIncrement, bool easeDown, float offset, bool onlyIfWindy) =>
            On.Celeste.Decal.MakeBannerHooks.Chain(static (s, a, b, c, d, e, f, g) => s.BodyMakeBanner(a, b, c, d, e, f, g))(this, speed, amplitude, sliceSize, sliceSinIncrement, easeDown, offset, onlyIfWindy);
        /// <summary>
        /// The game's body adds a swaying banner to the decal; this stub only records the
        /// arguments.
        /// </summary>
        private void BodyMakeBanner(float speed, float amplitude, int sliceSize, float sliceSinIncrement, bool easeDown, float offset, bool onlyIfWindy) =>
            Record("MakeBanner", $"speed={speed} amplitude={amplitude} sliceSize={sliceSize} sliceSinIncrement={sliceSinIncrement} easeDown={easeDown} offset={offset} onlyIfWindy={onlyIfWindy}");

        // The decal animates over the listed frames of its textures.
        public void MakeAnimation(int[] frames) =>
            On.Celeste.Decal.MakeAnimationHooks.Chain(static (s, a) => s.BodyMakeAnimation(a))(this, frames);
        private void BodyMakeAnimation(int[] frames) {
            Record("MakeAnimation", $"frames={Csv(frames)}");
            if (frames == null || frames.Length == 0) return;
            var all = textures;
            textures = frames.Select(i => all[Math.Clamp(i, 0, all.Count - 1)]).ToList();
            frame = 0f;
            animated = true;
        }

        public void MakeFlagSwap(string flag, string offPath, string onPath) =>
            On.Celeste.Decal.MakeFlagSwapHooks.Chain(static (s, a, b, c) => s.BodyMakeFlagSwap(a, b, c))(this, flag, offPath, onPath);
        /// <summary>
        /// The game swaps the decal's texture with the flag; this stub only records the call and
        /// keeps the texture it has.
        /// </summary>
        private void BodyMakeFlagSwap(string flag, string offPath, string onPath) =>
            Record("MakeFlagSwap", $"flag={flag} offPath={offPath} onPath={onPath}");

        public void MakeMirror(string path, bool keepOffsetsClose) =>
            On.Celeste.Decal.MakeMirror_string_boolHooks.Chain(static (s, a, b) => s.BodyMakeMirror(a, b))(this, path, keepOffsetsClose);
        /// <summary>
        /// Only recorded here; the game builds a mirror effect from the path.
        /// </summary>
        private void BodyMakeMirror(string path, bool keepOffsetsClose) =>
            Record("MakeMirror", $"path={path} keepOffsetsClose={keepOffsetsClose}");

        public void MakeScaredAnimation(int hideRange, int showRange, int[] idleFrames, int[] hiddenFrames, int[] showFrames, int[] hideFrames) =>
            On.Celeste.Decal.MakeScaredAnimationHooks.Chain(static (s, a, b, c, d, e, f) => s.BodyMakeScaredAnimation(a, b, c, d, e, f))(this, hideRange, showRange, idleFrames, hiddenFrames, showFrames, hideFrames);
        /// <summary>
        /// Only recorded here; the game makes the decal hide and show as the player comes near.
        /// </summary>
        private void BodyMakeScaredAnimation(int hideRange, int showRange, int[] idleFrames, int[] hiddenFrames, int[] showFrames, int[] hideFrames) =>
            Record("MakeScaredAnimation", $"hideRange={hideRange} showRange={showRange} idleFrames={Csv(idleFrames)} hiddenFrames={Csv(hiddenFrames)} showFrames={Csv(showFrames)} hideFrames={Csv(hideFrames)}");

        // A Solid of w x h whose top-left is the decal's position plus (x, y).
        public void MakeSolid(float x, float y, float w, float h, int surfaceSoundIndex, bool blockWaterfalls, bool safe) =>
            On.Celeste.Decal.MakeSolidHooks.Chain(static (s, a, b, c, d, e, f, g) => s.BodyMakeSolid(a, b, c, d, e, f, g))(this, x, y, w, h, surfaceSoundIndex, blockWaterfalls, safe);
        private void BodyMakeSolid(float x, float y, float w, float h, int surfaceSoundIndex, bool blockWaterfalls, bool safe) {
            Record("MakeSolid", $"x={x} y={y} w={w} h={h} surfaceSoundIndex={surfaceSoundIndex} blockWaterfalls={blockWaterfalls} safe={safe}");
            // Here surfaceSoundIndex and blockWaterfalls reach only the record; the game also sets
            // them on the solid it adds.
            solid = new Solid(Position + new Vector2(x, y), w, h, safe);
            Scene?.Add(solid);
        }

        // Rides the solid (or, with jumpthrus, also the jump-through) that overlaps the w x h box at
        // the decal's position plus (x, y): moves with it, is removed when it is destroyed, hidden
        // and stopped while it is disabled.
        public void MakeStaticMover(int x, int y, int w, int h, bool jumpthrus) =>
            On.Celeste.Decal.MakeStaticMoverHooks.Chain(static (s, a, b, c, d, e) => s.BodyMakeStaticMover(a, b, c, d, e))(this, x, y, w, h, jumpthrus);
        private void BodyMakeStaticMover(int x, int y, int w, int h, bool jumpthrus) {
            Record("MakeStaticMover", $"x={x} y={y} w={w} h={h} jumpthrus={jumpthrus}");
            Rectangle box() => new((int)X + x, (int)Y + y, w, h);
            Add(new StaticMover {
                SolidChecker = s => s.CollideRect(box()),
                JumpThruChecker = j => jumpthrus && j.CollideRect(box()),
                OnMove = v => Position += v,
                OnDestroy = () => RemoveSelf(),
                OnDisable = () => Active = Visible = false
            });
        }

        public void CreateSmoke(Vector2 offset, bool inbg) =>
            On.Celeste.Decal.CreateSmokeHooks.Chain(static (s, a, b) => s.BodyCreateSmoke(a, b))(this, offset, inbg);
        /// <summary>
        /// Only recorded here; the game spawns smoke at the offset.
        /// </summary>
        private void BodyCreateSmoke(Vector2 offset, bool inbg) =>
            Record("CreateSmoke", $"offset={offset.X},{offset.Y} inbg={inbg}");
    }
}
