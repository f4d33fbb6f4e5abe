// Stand-in for the Monocle engine core (written for this project from the mod's callers): the
// texture atlas (sizes read from placeholder PNGs), images, sprites with animations as frame
// lists, particles and draw calls. Rendering is a renderer's job and is not rebuilt: draws do
// nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle {
    public class MTexture {
        public string AtlasPath;
        public Rectangle ClipRect;
        public int Width, Height;
        public MTexture(string path, int width, int height) { AtlasPath = path; Width = width; Height = height; ClipRect = new Rectangle(0, 0, width, height); }
        /// <summary>
        /// The applyTo argument is ignored in this stub, which always returns a new texture, unlike
        /// Monocle, which fills in and returns applyTo when one is given.
        /// </summary>
        public MTexture GetSubtexture(int x, int y, int width, int height, MTexture applyTo = null) => new(AtlasPath, width, height) { ClipRect = new Rectangle(ClipRect.X + x, ClipRect.Y + y, width, height) };
        public MTexture GetSubtexture(Rectangle rect) => GetSubtexture(rect.X, rect.Y, rect.Width, rect.Height);
        public override string ToString() => AtlasPath;
        /// <summary>
        /// Draws nothing in this stub, unlike Monocle's MTexture, which renders the clipped texture
        /// region at the given position; DrawCentered below is empty as well.
        /// </summary>
        public void Draw(Vector2 position) { }
        public void DrawCentered(Vector2 position, Color color, Vector2 scale, float rotation = 0f) { }
    }

    public class Atlas {
        // The folder of the mod's own images; a path with no file there is one of the game's own
        // textures, which gets a blank 8x8 fallback.
        public string Root;
        private readonly Dictionary<string, MTexture> textures = new(StringComparer.OrdinalIgnoreCase);
        public Atlas(string root) { Root = root; }

        public MTexture this[string id] { get => Get(id) ?? Cache(id, new MTexture(id, 8, 8)); set => textures[id] = value; }
        private MTexture Cache(string id, MTexture t) => textures[id] = t;
        private MTexture Get(string id) {
            if (textures.TryGetValue(id, out var t)) return t;
            string file = Root == null ? null : Path.Combine(Root, id.Replace('\\', '/') + ".png");
            if (file == null || !File.Exists(file)) return null;
            using var s = File.OpenRead(file);
            var header = new byte[24];
            s.ReadExactly(header);
            int w = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
            int h = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
            return Cache(id, new MTexture(id, w, h));
        }
        // Frames are the textures named key followed by a number ("idle00", "idle01" ...).
        public List<MTexture> GetAtlasSubtextures(string key) {
            var list = new List<MTexture>();
            for (int i = 0; i < 1000; i++) {
                var t = Get(key + i) ?? Get(key + i.ToString("00")) ?? Get(key + i.ToString("000"));
                if (t == null) { if (i > 0) break; continue; }
                list.Add(t);
            }
            if (list.Count == 0 && Get(key) is MTexture single) list.Add(single);
            return list;
        }
    }

    public abstract class GraphicsComponent : Component {
        public Vector2 Position, Origin, Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;
        public bool FlipX, FlipY;
        protected GraphicsComponent(bool active) : base(active, true) { }
        public Vector2 RenderPosition { get => (Entity?.Position ?? Vector2.Zero) + Position; set => Position = value - (Entity?.Position ?? Vector2.Zero); }
        public float X { get => Position.X; set => Position.X = value; }
        /// <summary>
        /// Does nothing here, unlike Monocle, which draws the graphic again at offsets around it to
        /// outline it.
        /// </summary>
        public void DrawOutline(int offset = 1) { }
    }

    public class Image : GraphicsComponent {
        public MTexture Texture;
        public Image(MTexture texture) : base(false) { Texture = texture; }
        protected Image(MTexture texture, bool active) : base(active) { Texture = texture; }
        public virtual float Width => Texture?.Width ?? 0;
        public virtual float Height => Texture?.Height ?? 0;
        public Image CenterOrigin() { Origin = new Vector2(Width / 2f, Height / 2f); return this; }
        /// <summary>
        /// Renders nothing in this stub, unlike Monocle's Image, which draws its texture with the
        /// component's position, origin, scale, rotation, color and flips.
        /// </summary>
        public override void Render() { }
    }

    public class Sprite : Image {
        public class Animation { public float Delay; public MTexture[] Frames; public string Goto; }
        public Dictionary<string, Animation> Animations { get; } = new();
        public float Rate = 1f;
        public bool UseRawDeltaTime;
        public Vector2? Justify;
        public Action<string> OnFinish, OnLoop, OnChange, OnLastFrame;
        public Action<int> OnFrameChange;
        public string CurrentAnimationID { get; private set; } = "";
        public int CurrentAnimationFrame { get; private set; }
        public bool Animating { get; private set; }
        private Animation current;
        private float timer;
        private readonly Atlas atlas;
        public string Path;

        public Sprite(Atlas atlas, string path) : base(null, true) { this.atlas = atlas; Path = path; }

        private MTexture[] Frames(string path, int[] frames = null) {
            var all = atlas?.GetAtlasSubtextures(Path + path) ?? new List<MTexture>();
            if (all.Count == 0) all.Add(atlas?[Path + path] ?? new MTexture(Path + path, 8, 8));
            return frames == null ? all.ToArray() : frames.Select(i => i < all.Count ? all[i] : all[^1]).ToArray();
        }
        public void AddLoop(string id, string path, float delay) => Animations[id] = new Animation { Delay = delay, Frames = Frames(path), Goto = id };
        public void AddLoop(string id, string path, float delay, params int[] frames) => Animations[id] = new Animation { Delay = delay, Frames = Frames(path, frames), Goto = id };
        public void AddLoop(string id, float delay, params MTexture[] frames) => Animations[id] = new Animation { Delay = delay, Frames = frames, Goto = id };
        public void Add(string id, string path, float delay, params int[] frames) => Animations[id] = new Animation { Delay = delay, Frames = Frames(path, frames) };
        public void Add(string id, string path, float delay, string into, params int[] frames) => Animations[id] = new Animation { Delay = delay, Frames = Frames(path, frames), Goto = into };
        public void Add(string id, float delay, string into, params MTexture[] frames) => Animations[id] = new Animation { Delay = delay, Frames = frames, Goto = into };

        public bool Has(string id) => id != null && Animations.ContainsKey(id);
        public void Play(string id, bool restart = false, bool randomizeFrame = false) {
            if (CurrentAnimationID == id && !restart) return;
            if (!Animations.TryGetValue(id, out var anim)) throw new Exception("No Animation defined for ID: " + id);
            OnChange?.Invoke(CurrentAnimationID);
            CurrentAnimationID = id; current = anim; Animating = anim.Delay > 0;
            SetFrame(randomizeFrame ? Calc.Random.Next(anim.Frames.Length) : 0);
            timer = 0;
        }
        public void SetAnimationFrame(int frame) { if (current != null) { SetFrame(frame % current.Frames.Length); timer = 0; } }
        private void SetFrame(int frame) { CurrentAnimationFrame = frame; Texture = current.Frames[frame]; OnFrameChange?.Invoke(frame); }
        public override float Width => current?.Frames[0].Width ?? base.Width;
        public override float Height => current?.Frames[0].Height ?? base.Height;
        public override void Update() {
            if (!Animating || current == null) return;
            timer += (UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime) * Rate;
            while (current != null && Animating && timer >= current.Delay) {
                timer -= current.Delay;
                if (CurrentAnimationFrame + 1 < current.Frames.Length) { SetFrame(CurrentAnimationFrame + 1); continue; }
                OnLastFrame?.Invoke(CurrentAnimationID);
                if (current.Goto == CurrentAnimationID) { OnLoop?.Invoke(CurrentAnimationID); SetFrame(0); }
                else if (current.Goto != null && Animations.ContainsKey(current.Goto)) { var id = CurrentAnimationID; Play(current.Goto); OnFinish?.Invoke(id); }
                else { Animating = false; OnFinish?.Invoke(CurrentAnimationID); }
            }
        }
    }

    /// <summary>
    /// Every call in this class is empty here, whereas Monocle's Draw renders the shape through its
    /// shared sprite batch.
    /// </summary>
    public static class Draw {
        public static void Circle(Vector2 position, float radius, Color color, float thickness, int resolution) { }
        public static void Rect(Rectangle rect, Color color) { }
        public static void HollowRect(float x, float y, float width, float height, Color color) { }
    }
}
