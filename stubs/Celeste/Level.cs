// Stand-in for the game's level, session and map data, and the loader that builds rooms from an
// XML map (written for this project from the mod's callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Celeste.Mod.Backdrops;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste {
    public static class Tags {
        public static readonly BitTag Global = new("global"), Persistent = new("persistent"), TransitionUpdate = new("transitionUpdate"),
            PauseUpdate = new("pauseUpdate"), FrozenUpdate = new("frozenUpdate");
    }

    public class Level : Scene {
        public Session Session;
        public Camera Camera = new(320, 180);
        public Vector2 CameraOffset, Wind;
        public Rectangle Bounds;
        public bool Transitioning;
        public ParticleSystem Particles = new(), ParticlesFG = new(), ParticlesBG = new();
        public FormationBackdrop FormationBackdrop = new();
        public BackdropRenderer Foreground = new(), Background = new();
        public ScreenWipe Wipe;
        public const float TransitionTime = 0.25f;
        private float transitionTimer;
        private Vector2 transitionCameraFrom;

        /// <summary>
        /// This stub takes the session in its constructor and builds the backdrops there. The
        /// game's Level is created without arguments and gets its session from the level loader.
        /// </summary>
        public Level(Session session) {
            Session = session;
            Background.Backdrops.AddRange(Loader.CreateBackdrops(session.MapData.Background));
            Foreground.Backdrops.AddRange(Loader.CreateBackdrops(session.MapData.Foreground));
        }

        // Builds the session's room: its entities, triggers, decals and solids, and a player at
        // the respawn point when there is none; then snaps the camera to the player.
        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
            var room = Session.LevelData;
            Bounds = room.Bounds;
            Wind = room.Wind;
            // The room is built with the shared random seeded from its name, so what is picked at
            // random as it loads (seeded decals) comes out the same on each load.
            Calc.PushRandom(room.Name.Aggregate(0, (h, c) => h * 31 + c));
            Vector2 offset = room.Position;
            if (Session.RespawnPoint == null) Session.RespawnPoint = Session.GetSpawnPoint(room.Spawns.Count > 0 ? room.Spawns[0] : Bounds.Center.ToVector2());
            if (room.Solids != null) Add(new SolidTiles(offset, room.Solids));
            foreach (var data in room.Entities.Concat(room.Triggers)) {
                if (data.Name == "player") continue;
                var e = Loader.CreateEntity(data, offset);
                if (e != null) Add(e);
            }
            foreach (var d in room.FgDecals.Concat(room.BgDecals))
                Add(new Decal(d.Texture, offset + d.Position, d.Scale, d.Depth, d.Rotation, d.Color));
            var player = Tracker.GetEntity<Player>();
            bool spawned = player == null;
            if (spawned) Add(player = new Player(Session.RespawnPoint.Value, PlayerSpriteMode.Madeline));
            player.IntroType = playerIntro;
            Entities.UpdateLists();
            // A new player spawns once the room's entities are awake (and those that left on awake are gone).
            if (spawned) Mod.Everest.Events.Player.RaiseSpawn(player);
            Calc.PopRandom();
            if (!Transitioning) Camera.Position = ClampCamera(player.CameraTarget);
        }

        public Vector2 ClampCamera(Vector2 at) => new(
            MathHelper.Clamp(at.X, Bounds.Left, Math.Max(Bounds.Left, Bounds.Right - Camera.Viewport.Width)),
            MathHelper.Clamp(at.Y, Bounds.Top, Math.Max(Bounds.Top, Bounds.Bottom - Camera.Viewport.Height)));

        public override void Update() {
            if (Transitioning) {
                foreach (var e in Entities) if (e.Active && e.TagCheck(Tags.TransitionUpdate)) e.Update();
                transitionTimer -= Engine.DeltaTime;
                var player = Tracker.GetEntity<Player>();
                if (player != null) Camera.Position = Vector2.Lerp(ClampCamera(player.CameraTarget), transitionCameraFrom, Math.Max(0f, transitionTimer / TransitionTime));
                if (transitionTimer <= 0f) Transitioning = false;
            } else base.Update();
            Background.Update(this);
            Foreground.Update(this);
            Wipe?.Update(this);
            if (!Transitioning) CheckPlayerBounds();
        }

        // Leaving the room into another one starts a transition; falling out of the bottom kills;
        // the sides of a room with no neighbour hold the player.
        private void CheckPlayerBounds() {
            var player = Tracker.GetEntity<Player>();
            if (player == null || player.Dead || Bounds.Contains(player.Center)) return;
            var next = Session.MapData.Levels.FirstOrDefault(l => l != Session.LevelData && l.Bounds.Contains(player.Center));
            if (next != null) { TransitionTo(next, player); return; }
            if (player.Top > Bounds.Bottom) player.Die(-Vector2.UnitY);
            else if (player.Left < Bounds.Left) player.Left = Bounds.Left;
            else if (player.Right > Bounds.Right) player.Right = Bounds.Right;
        }

        private void TransitionTo(LevelData next, Player player) {
            Console.WriteLine($"[transition] {Session.Level} -> {next.Name}");
            foreach (var e in Entities) if (!(e is Player) && !e.TagCheck(Tags.Global) && !e.TagCheck(Tags.Persistent)) Remove(e);
            Entities.UpdateLists();
            Session.Level = next.Name;
            Session.RespawnPoint = next.Spawns.Count > 0 ? Session.GetSpawnPoint(player.Position) : player.Position;
            Transitioning = true;
            transitionTimer = TransitionTime;
            LoadLevel(Player.IntroTypes.Transition);
            // The pan starts from where the camera is once the new room's entities are in.
            transitionCameraFrom = Camera.Position;
        }

        // Plays the current death wipe; when it is done the room is loaded again with a new player.
        public void OnPlayerDied(Player player) {
            Console.WriteLine($"[death] {Dump.V(player.Position)}");
            var wipe = Session.MapData.Data.Wipe ?? ((s, w, c) => new AngledWipe(s, w, c));
            wipe(this, false, Reload);
        }

        public void Reload() {
            Wipe = null;
            foreach (var e in Entities) if (!e.TagCheck(Tags.Global)) Remove(e);
            Entities.UpdateLists();
            LoadLevel(Player.IntroTypes.Respawn);
            Console.WriteLine($"[respawn] {Dump.V(Session.RespawnPoint.Value)}");
        }
    }

    /// <summary>
    /// Holds only a dash count, unlike the game's PlayerInventory, which also carries dream dash,
    /// backpack and no-refills settings.
    /// </summary>
    public struct PlayerInventory {
        public int Dashes;
        public PlayerInventory(int dashes) { Dashes = dashes; }
        public static readonly PlayerInventory Default = new(1);
    }

    public class Session {
        public MapData MapData;
        public string Level;
        public Vector2? RespawnPoint;
        public HashSet<string> Flags = new();
        public PlayerInventory Inventory = PlayerInventory.Default;

        public Session(MapData map) { MapData = map; Level = map.Levels[0].Name; }
        public LevelData LevelData => MapData.Get(Level);
        public bool GetFlag(string flag) => Flags.Contains(flag);
        public void SetFlag(string flag, bool setTo = true) { if (setTo) Flags.Add(flag); else Flags.Remove(flag); }
        // The room's spawn nearest to a point, or the point when the room has none.
        public Vector2 GetSpawnPoint(Vector2 from) {
            var spawns = LevelData.Spawns;
            return spawns.Count == 0 ? from : spawns.OrderBy(s => Vector2.DistanceSquared(s, from)).First();
        }
    }

    public class AreaData {
        public Action<Scene, bool, Action> Wipe;
        public string Jumpthru = "wood";
        public static AreaData Get(Scene scene) => (scene as Level)?.Session.MapData.Data;
    }

    // A map read from XML: Map > levels > level, Map > Style > Foregrounds | Backgrounds, and an
    // optional Map > meta (wipe, jumpthru).
    public class MapData {
        public AreaData Data = new();
        public List<LevelData> Levels = new();
        public BinaryPacker.Element Foreground, Background;

        public MapData(string path) {
            var root = BinaryPacker.FromXml(path);
            foreach (var level in root.Child("levels")?.Children ?? new()) Levels.Add(new LevelData(level));
            var style = root.Child("Style");
            Foreground = style?.Child("Foregrounds");
            Background = style?.Child("Backgrounds");
            if (root.Child("meta") is BinaryPacker.Element meta) {
                Data.Jumpthru = meta.Attr("jumpthru", Data.Jumpthru);
                new Mod.Meta.MapMeta { Wipe = meta.Attr("wipe") }.ApplyTo(Data);
            }
        }
        public LevelData Get(string name) => Levels.FirstOrDefault(l => l.Name == name);
    }

    public class DecalData {
        public string Texture;
        public Vector2 Position, Scale;
        public float Rotation;
        public Color Color;
        public int Depth;
    }

    public class LevelData {
        public string Name;
        public Rectangle Bounds;
        public List<EntityData> Entities = new(), Triggers = new();
        public List<DecalData> FgDecals = new(), BgDecals = new();
        public List<Vector2> Spawns = new();
        public bool[,] Solids;
        public Vector2 Wind;                // the level's wind while in this room (windX, windY)
        public Vector2 Position => Bounds.Location.ToVector2();

        public LevelData(BinaryPacker.Element e) {
            Name = e.Attr("name");
            Bounds = new Rectangle(e.AttrInt("x"), e.AttrInt("y"), e.AttrInt("width"), e.AttrInt("height"));
            Wind = new Vector2(e.AttrFloat("windX"), e.AttrFloat("windY"));
            foreach (var c in e.Child("entities")?.Children ?? new()) Entities.Add(new EntityData(c, this));
            foreach (var c in e.Child("triggers")?.Children ?? new()) Triggers.Add(new EntityData(c, this));
            foreach (var p in Entities.Where(d => d.Name == "player")) Spawns.Add(Position + p.Position);
            ReadDecals(e.Child("fgdecals"), FgDecals, -10500);
            ReadDecals(e.Child("bgdecals"), BgDecals, 9000);
            if (e.Child("solids") is BinaryPacker.Element solids) {
                var rows = solids.Attr("innerText").Trim().Split('\n').Select(r => r.Trim()).ToArray();
                Solids = new bool[Bounds.Width / 8, Bounds.Height / 8];
                for (int y = 0; y < rows.Length && y < Solids.GetLength(1); y++)
                    for (int x = 0; x < rows[y].Length && x < Solids.GetLength(0); x++)
                        Solids[x, y] = rows[y][x] != '0' && !char.IsWhiteSpace(rows[y][x]);
            }
        }

        private static void ReadDecals(BinaryPacker.Element list, List<DecalData> into, int depth) {
            foreach (var d in list?.Children ?? new()) into.Add(new DecalData {
                Texture = d.Attr("texture"), Position = new Vector2(d.AttrFloat("x"), d.AttrFloat("y")),
                Scale = new Vector2(d.AttrFloat("scaleX", 1f), d.AttrFloat("scaleY", 1f)), Rotation = d.AttrFloat("rotation"),
                Color = d.HasAttr("color") ? Calc.HexToColorWithAlpha(d.Attr("color")) : Color.White, Depth = d.AttrInt("depth", depth)
            });
        }
    }

    public class EntityData {
        public int ID;
        public string Name;
        public LevelData Level;
        public Vector2 Position;
        public int Width, Height;
        public Vector2[] Nodes;
        public Dictionary<string, object> Values = new();

        public EntityData(BinaryPacker.Element e, LevelData level) {
            Name = e.Name; Level = level;
            ID = e.AttrInt("id"); Position = new Vector2(e.AttrFloat("x"), e.AttrFloat("y"));
            Width = e.AttrInt("width"); Height = e.AttrInt("height");
            Nodes = e.Children.Where(c => c.Name == "node").Select(c => new Vector2(c.AttrFloat("x"), c.AttrFloat("y"))).ToArray();
            foreach (var kv in e.Attributes) Values[kv.Key] = kv.Value;
        }

        public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v != null ? v.ToString() : defaultValue;
        public string String(string key, string defaultValue = "") => Attr(key, defaultValue);
        public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out var v) && bool.TryParse(v.ToString(), out bool b) ? b : defaultValue;
        public float Float(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        /// <summary>
        /// Parses the value as a float and truncates it, so "2.7" gives 2 in this stub. The game's
        /// EntityData.Int parses an integer and returns the default for such a value.
        /// </summary>
        public int Int(string key, int defaultValue = 0) => Values.ContainsKey(key) ? (int)Float(key, defaultValue) : defaultValue;
        public Color HexColor(string key, Color defaultValue = default) => Values.TryGetValue(key, out var v) && v.ToString() != "" ? Calc.HexToColorWithAlpha(v.ToString()) : defaultValue;
    }

    public struct EntityID {
        public string Level;
        public int ID;
        public EntityID(string level, int entityId) { Level = level; ID = entityId; }
        public override string ToString() => Level + ":" + ID;
    }

    /// <summary>
    /// This stub builds Elements from an XML file in memory. The game's BinaryPacker reads its
    /// packed binary map files instead.
    /// </summary>
    public static class BinaryPacker {
        public class Element {
            public string Name;
            public Dictionary<string, object> Attributes = new();
            public List<Element> Children = new();

            public bool HasAttr(string name) => Attributes.ContainsKey(name);
            public Element Child(string name) => Children.FirstOrDefault(c => c.Name == name);
            public string Attr(string name, string defaultValue = "") => Attributes.TryGetValue(name, out var v) && v != null ? v.ToString() : defaultValue;
            public float AttrFloat(string name, float defaultValue = 0f) =>
                float.TryParse(Attr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
            public int AttrInt(string name, int defaultValue = 0) => HasAttr(name) ? (int)AttrFloat(name, defaultValue) : defaultValue;
        }

        // An XML element becomes an Element: its attributes, its child elements, and its text as
        // the attribute "innerText". XML names can't hold '/', so an <entity>, <trigger> or
        // <effect> element takes its name from its "name" attribute ("TorsaNix/Whirlpool").
        public static Element FromXml(string path) => FromXml(XDocument.Load(path).Root);
        public static Element FromXml(XElement x) {
            var e = new Element { Name = x.Name.LocalName };
            foreach (var a in x.Attributes()) e.Attributes[a.Name.LocalName] = a.Value;
            if (e.Name is "entity" or "trigger" or "effect" && e.Attributes.Remove("name", out var name)) e.Name = name.ToString();
            var text = string.Concat(x.Nodes().OfType<XText>().Select(t => t.Value));
            if (text.Trim() != "") e.Attributes["innerText"] = text;
            foreach (var c in x.Elements()) e.Children.Add(FromXml(c));
            return e;
        }
    }

    // Creates entities and backdrops from map data: the loaded assemblies' [CustomEntity] and
    // [CustomBackdrop] names, and the game's own entities by their map names.
    public static class Loader {
        public static readonly Dictionary<string, string> GameEntities = new() {
            ["jumpThru"] = "Celeste.JumpthruPlatform", ["spring"] = "Celeste.Spring", ["wallSpringLeft"] = "Celeste.Spring",
            ["wallSpringRight"] = "Celeste.Spring", ["booster"] = "Celeste.Booster", ["seekerBarrier"] = "Celeste.SeekerBarrier",
            ["touchSwitch"] = "Celeste.TouchSwitch", ["theoCrystal"] = "Celeste.TheoCrystal", ["finalBoss"] = "Celeste.FinalBoss",
            ["refill"] = "Celeste.Refill", ["swapBlock"] = "Celeste.SwapBlock", ["exitBlock"] = "Celeste.ExitBlock", ["dashBlock"] = "Celeste.DashBlock",
            ["trackSpinner"] = "Celeste.TrackSpinner", ["rotateSpinner"] = "Celeste.RotateSpinner",
        };
        private static int scannedAssemblies;
        private static readonly Dictionary<string, Type> entities = new(), backdrops = new();

        private static void Scan() {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length == scannedAssemblies) return;
            scannedAssemblies = assemblies.Length;
            foreach (var a in assemblies) {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) {
                    foreach (var id in t.GetCustomAttribute<CustomEntityAttribute>(false)?.IDs ?? Array.Empty<string>()) entities[id.Trim()] = t;
                    foreach (var id in t.GetCustomAttribute<CustomBackdropAttribute>(false)?.IDs ?? Array.Empty<string>()) backdrops[id.Trim()] = t;
                }
            }
        }

        public static Entity CreateEntity(EntityData data, Vector2 offset) {
            Scan();
            Type type = entities.GetValueOrDefault(data.Name) ??
                (GameEntities.TryGetValue(data.Name, out var name) ? typeof(Level).Assembly.GetType(name) : null);
            // The constructors the loader knows, most specific first.
            var id = new EntityID(data.Level?.Name, data.ID);
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var (types, args) in new (Type[], object[])[] {
                (new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) }, new object[] { data, offset, id }),
                (new[] { typeof(EntityData), typeof(Vector2) }, new object[] { data, offset }),
                (new[] { typeof(EntityData) }, new object[] { data }),
                (Type.EmptyTypes, Array.Empty<object>()) }) {
                var ctor = type?.GetConstructor(flags, types);
                if (ctor == null) continue;
                try {
                    var e = (Entity)ctor.Invoke(args);
                    e.SourceData = data;
                    return e;
                } catch (TargetInvocationException ex) {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            Console.WriteLine($"[loader] unknown entity {data.Name}");
            return null;
        }

        public static List<Backdrop> CreateBackdrops(BinaryPacker.Element list) {
            Scan();
            var result = new List<Backdrop>();
            foreach (var e in list?.Children ?? new()) {
                var ctor = backdrops.GetValueOrDefault(e.Name)?.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(BinaryPacker.Element) });
                if (ctor == null) { Console.WriteLine($"[loader] unknown backdrop {e.Name}"); continue; }
                Backdrop b;
                try { b = (Backdrop)ctor.Invoke(new object[] { e }); } catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
                b.OnlyIfFlag = e.Attr("flag"); b.OnlyIfNotFlag = e.Attr("notflag");
                result.Add(b);
            }
            return result;
        }
    }
}
