// Stand-in for the mod loader (Everest), written for this project from the mod's callers: the
// player events, the mod's own content, the module base class, logging, the entity/backdrop
// attributes, map meta wipes and the fake entry assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Monocle;

namespace Celeste.Mod {
    public static class Everest {
        public static class Events {
            public static class Player {
                public delegate void PlayerHandler(global::Celeste.Player player);
                public static event PlayerHandler OnDie, OnSpawn;
                public static void RaiseDie(global::Celeste.Player player) => OnDie?.Invoke(player);
                public static void RaiseSpawn(global::Celeste.Player player) => OnSpawn?.Invoke(player);
                public static int DieCount => OnDie?.GetInvocationList().Length ?? 0;
                public static int SpawnCount => OnSpawn?.GetInvocationList().Length ?? 0;
            }
        }

        public static class Content {
            // The mod's root folder: the first folder, walking up from the working directory or
            // the program's folder, that holds Graphics/Atlases/Gameplay.
            private static string root;
            public static string Root => root ??= FindRoot();
            private static string FindRoot() {
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "Graphics", "Atlases", "Gameplay"))) return d.FullName;
                return null;
            }
            // A path without its extension, as the loader names assets.
            public static bool TryGet(string path, out ModAsset asset) {
                asset = null;
                if (Root == null) return false;
                string full = Path.Combine(Root, path.Replace('\\', '/'));
                string dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir)) return false;
                string file = File.Exists(full) ? full : Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault();
                if (file == null) return false;
                asset = new ModAsset();
                return true;
            }
        }
    }

    public class ModAsset { }

    public class EverestModule {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;
        public virtual void OnInputInitialize() { }
        public virtual void Load() { }
        public virtual void Unload() { }
    }

    public class EverestModuleSettings { }
    public class EverestModuleSession { }
    public class EverestModuleSaveData { }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger {
        public static readonly Dictionary<string, LogLevel> Levels = new();
        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
        public static void Log(string tag, string message) => Log(LogLevel.Verbose, tag, message);
        public static void Log(LogLevel level, string tag, string message) => Console.WriteLine($"[log] {level} {tag}: {message}");
    }

    namespace Entities {
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
        public class CustomEntityAttribute : Attribute {
            public string[] IDs;
            public CustomEntityAttribute(params string[] ids) { IDs = ids; }
        }
    }

    namespace Backdrops {
        [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
        public class CustomBackdropAttribute : Attribute {
            public string[] IDs;
            public CustomBackdropAttribute(params string[] ids) { IDs = ids; }
        }
    }

    namespace Helpers {
        public static class FakeAssembly {
            // The assembly whose types are the game's: here the stand-in's.
            public static Assembly GetFakeEntryAssembly() => typeof(global::Celeste.Level).Assembly;
        }
    }

    namespace Meta {
        public class MapMeta {
            public string Wipe;
            // A wipe named by its type's full name becomes the area's wipe: a constructor taking
            // (Scene, bool wipeIn, Action onComplete).
            public void ApplyTo(AreaData area) {
                if (string.IsNullOrEmpty(Wipe)) return;
                var ctor = Helpers.FakeAssembly.GetFakeEntryAssembly().GetType(Wipe)?.GetConstructor(new[] { typeof(Scene), typeof(bool), typeof(Action) });
                if (ctor == null) { Logger.Log(LogLevel.Warn, "MapMeta", $"unknown wipe {Wipe}"); return; }
                area.Wipe = (scene, wipeIn, onComplete) => ctor.Invoke(new object[] { scene, wipeIn, onComplete });
            }
        }
    }
}
