// Stand-in host for the game (written for this project): loads the mod as the loader does, plays a
// map with scripted input, and dumps the level's state as text for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public static class Host {
        public static EverestModule Module;
        public static Level Level;
        public static int Frame;

        // The loader's part: fresh settings, session and save data of the module's types, then
        // OnInputInitialize and Load.
        public static void LoadModule(EverestModule module) {
            Module = module;
            module._Settings = (EverestModuleSettings)New(module.SettingsType);
            module._SaveData = (EverestModuleSaveData)New(module.SaveDataType);
            module._Session = (EverestModuleSession)New(module.SessionType);
            module.OnInputInitialize();
            module.Load();
        }
        private static object New(Type t) => t == null ? null : Activator.CreateInstance(t);

        // Ends the level's scene and unloads the module.
        public static void Unload() {
            Level?.End();
            Module?.Unload();
            Level = null; Module = null; Engine.Scene = null;
        }

        // Starts a play of a map, ending the one before: a fresh module session, the first room
        // with the player at its first spawn (respawning there, unless another intro is given).
        // The entities are in the scene when this returns.
        public static Level Load(string mapPath, Player.IntroTypes intro = Player.IntroTypes.Respawn) {
            Level?.End();
            Dump.Snapshot();
            if (Module != null) Module._Session = (EverestModuleSession)New(Module.SessionType);
            Frame = 0;
            Level = new Level(new Session(new MapData(mapPath)));
            Engine.Scene = Level;
            Level.Begin();
            Level.LoadLevel(intro, true);
            return Level;
        }

        // One frame: the held keys, the input update, the engine step.
        public static void Step(string keys = "") {
            MInput.SetKeys(keys);
            MInput.Update();
            Engine.Step();
            Frame++;
        }

        // Runs frames; keysForFrame gets the frame index (from 0 at Load). With every > 0 the dump
        // is written every that many frames.
        public static void Run(int frames, Func<int, string> keysForFrame = null, int every = 0, TextWriter dumpTo = null) {
            for (int i = 0; i < frames; i++) {
                Step(keysForFrame?.Invoke(Frame) ?? "");
                if (every > 0 && Frame % every == 0) Dump.Write(dumpTo ?? Console.Out);
            }
        }

        // An input script: lines "frames,keys" (keys held that many frames, e.g. "30,RJ"), and
        // "mouse,X,Y" (sets the mouse position from the next frame on). Returns the keys of each
        // frame; a mouse line is applied when its frame is asked for.
        public static Func<int, string> ReadInput(string path, out int totalFrames) {
            var keys = new List<string>();
            var mouse = new Dictionary<int, Vector2>();
            foreach (var raw in File.ReadAllLines(path)) {
                var line = raw.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                var parts = line.Split(',');
                if (parts[0].Trim() == "mouse") {
                    mouse[keys.Count] = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
                    continue;
                }
                int n = int.Parse(parts[0]);
                for (int i = 0; i < n; i++) keys.Add(parts.Length > 1 ? parts[1].Trim() : "");
            }
            totalFrames = keys.Count;
            return frame => {
                if (mouse.TryGetValue(frame, out var m)) MInput.Mouse.Position = m;
                return frame < keys.Count ? keys[frame] : "";
            };
        }
    }

    public static class Dump {
        private static Dictionary<ParticleType, (string Name, Color Color, Color Color2)> particleTypes;

        // Names and colours of the game's static particle types, to show which ones changed.
        public static void Snapshot() {
            if (particleTypes == null) {
                particleTypes = new();
                foreach (var t in typeof(Level).Assembly.GetTypes())
                    foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(ParticleType)))
                        if (f.GetValue(null) is ParticleType p) particleTypes[p] = (t.Name + "." + f.Name, p.Color, p.Color2);
            }
            foreach (var p in particleTypes.Keys.ToList()) particleTypes[p] = (particleTypes[p].Name, p.Color, p.Color2);
        }
        public static string NameOf(ParticleType p) => p == null ? "-" : particleTypes != null && particleTypes.TryGetValue(p, out var e) ? e.Name : "ParticleType";

        public static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        public static string V(Vector2 v) => $"({F(v.X)},{F(v.Y)})";
        public static string Hex(Color c) => $"{c.R:X2}{c.G:X2}{c.B:X2}{c.A:X2}";

        public static void Write(TextWriter w) {
            var level = Engine.Scene as Level;
            w.WriteLine($"== frame {Host.Frame}");
            if (level == null) return;
            var player = level.Tracker.GetEntity<Player>();
            w.WriteLine(player == null ? "player none" :
                $"player pos={V(player.Position)} speed={V(player.Speed)} state={player.StateMachine.State} dashes={player.Dashes} facing={player.Facing} dead={player.Dead}");
            w.WriteLine($"camera {V(level.Camera.Position)}");
            w.WriteLine($"room {level.Session.Level} bounds={level.Bounds.X},{level.Bounds.Y},{level.Bounds.Width},{level.Bounds.Height} transitioning={level.Transitioning} wind={V(level.Wind)} formation={level.FormationBackdrop.Display}");
            w.WriteLine($"flags {string.Join(" ", level.Session.Flags.OrderBy(f => f, StringComparer.Ordinal))}");
            foreach (var e in level.Entities) {
                if (e is Player) continue;
                string line = $"entity {e.GetType().FullName} {V(e.Position)}";
                if (e is Decal d)
                    line += $" {d.Name} rotation={F(d.Rotation)} scale={V(d.scale)} color={Hex(d.Color)} depth={d.Depth} frame={F(d.frame)} visible={d.Visible} animationSpeed={F(d.AnimationSpeed)}";
                else line += Fields(e, typeof(Entity));
                w.WriteLine(line);
                foreach (var c in e.Components) w.WriteLine($"  {c.GetType().FullName}{Fields(c, typeof(Component))}");
            }
            foreach (var (name, r) in new[] { ("bg", level.Background), ("fg", level.Foreground) })
                foreach (var b in r.Backdrops) w.WriteLine($"backdrop {name} {b.GetType().FullName}{Fields(b, null, true)}");
            foreach (var (name, p) in new[] { ("fg", level.ParticlesFG), ("bg", level.ParticlesBG), ("", level.Particles) })
                if (p.Emitted > 0) w.WriteLine($"particles {name} emitted={p.Emitted} last={NameOf(p.LastType)} color={Hex(p.LastColor)}");
            if (particleTypes != null)
                foreach (var (p, e) in particleTypes)
                    if (p.Color != e.Color || p.Color2 != e.Color2) w.WriteLine($"particletype {e.Name} color={Hex(p.Color)} color2={Hex(p.Color2)}");
            if (level.Wipe != null) w.WriteLine($"wipe {level.Wipe.GetType().FullName} {F(level.Wipe.Percent)}");
        }

        // " name=value" for the simple fields declared below the given base type (public ones, or
        // all of them for backdrops, whose state is private).
        private static string Fields(object o, Type below, bool nonPublic = false) {
            var flags = BindingFlags.Public | BindingFlags.Instance | (nonPublic ? BindingFlags.NonPublic : 0);
            var parts = new List<string>();
            for (var t = o.GetType(); t != null && t != below && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(flags | BindingFlags.DeclaredOnly)) {
                    if (f.Name.Contains('<')) continue;
                    string s = Simple(f.GetValue(o));
                    if (s != null) parts.Add($"{f.Name}={s}");
                }
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }

        private static string Simple(object v) => v switch {
            null => null,
            float f => F(f),
            double d => F((float)d),
            bool or int or long or byte or short or uint or Enum => v.ToString(),
            string s => '"' + s + '"',
            Vector2 p => V(p),
            Color c => Hex(c),
            Rectangle r => $"{r.X},{r.Y},{r.Width},{r.Height}",
            MTexture t => $"{t.AtlasPath}@{t.ClipRect.X},{t.ClipRect.Y}",
            _ => null
        };
    }
}
