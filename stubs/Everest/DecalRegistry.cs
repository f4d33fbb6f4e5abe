// Stand-in for the loader's decal registry and its property handlers (written for this project from the mod's callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Registry.DecalRegistryHandlers;

namespace Celeste.Mod.Registry.DecalRegistryHandlers {
    public abstract class DecalRegistryHandler {
        public abstract string Name { get; }
        public abstract void Parse(XmlAttributeCollection xml);
        public abstract void ApplyTo(Decal decal);

        // Attribute text parsed with the invariant culture; a missing attribute gives the default.
        public static T Get<T>(XmlAttributeCollection xml, string name, T defaultValue = default) =>
            xml?[name]?.Value is string s ? (T)Convert.ChangeType(s.Trim(), typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        public static T? GetNullable<T>(XmlAttributeCollection xml, string name) where T : struct =>
            xml?[name] == null ? null : Get<T>(xml, name);
        public static bool GetBool(XmlAttributeCollection xml, string name, bool defaultValue = false) => Get(xml, name, defaultValue);
        public static string GetString(XmlAttributeCollection xml, string name, string defaultValue = null) => Get(xml, name, defaultValue);
        // "rrggbb" or "rrggbbaa", with or without '#'.
        public static Color GetHexColor(XmlAttributeCollection xml, string name, Color defaultValue) =>
            xml?[name]?.Value is string s ? (s.TrimStart('#').Length >= 8 ? Calc.HexToColorWithAlpha(s) : Calc.HexToColor(s)) : defaultValue;
    }
}

namespace Celeste.Mod {
    public static class DecalRegistry {
        // Handlers by property name.
        public static readonly Dictionary<string, Func<DecalRegistryHandler>> PropertyHandlers = new();
        // Registry entries in file order: a decal path and its properties (name, attributes).
        public static readonly List<(string Path, List<(string Name, XmlAttributeCollection Attributes)> Properties)> Entries = new();

        public static void AddPropertyHandler<T>() where T : DecalRegistryHandler, new() => PropertyHandlers[new T().Name] = () => new T();

        // <decals><decal path="TEXTURE"><property attr="..."/> ...</decal> ...</decals>; adds to what is loaded.
        public static void LoadFile(string path) {
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                if (node is not XmlElement decal || decal.Name != "decal") continue;
                var props = new List<(string, XmlAttributeCollection)>();
                foreach (XmlNode p in decal.ChildNodes)
                    if (p is XmlElement e) props.Add((e.Name, e.Attributes));
                Entries.Add((decal.GetAttribute("path"), props));
            }
        }

        // Called when a decal is added to a scene. An entry's path is a texture name without
        // "decals/"; it matches a decal whose texture is that name, or lies in that folder
        // ("1-forsakencity" matches "1-forsakencity/flag"). Every matching entry applies, in file order.
        public static void ApplyTo(Decal decal) {
            string texture = decal.Name.Substring("decals/".Length);
            foreach (var (path, props) in Entries) {
                if (texture != path && !texture.StartsWith(path.TrimEnd('/') + "/")) continue;
                foreach (var (name, xml) in props) Apply(decal, name, xml);
            }
        }

        private static void Apply(Decal decal, string name, XmlAttributeCollection xml) {
            Console.WriteLine($"[decalregistry] {decal.Name} {name}");
            switch (name) {
                // The game's own properties (and solid / staticMover, with RegistryDecal's defaults).
                case "animation":
                    float delay = DecalRegistryHandler.Get(xml, "delay", 0f);
                    if (delay > 0f) decal.AnimationSpeed = 1f / delay;
                    decal.MakeAnimation(Frames(xml, "frames"));
                    break;
                case "scared":
                    decal.MakeScaredAnimation(DecalRegistryHandler.Get(xml, "hideRange", 0), DecalRegistryHandler.Get(xml, "showRange", 0),
                        Frames(xml, "idleFrames"), Frames(xml, "hiddenFrames"), Frames(xml, "showFrames"), Frames(xml, "hideFrames"));
                    break;
                case "solid":
                    decal.MakeSolid(DecalRegistryHandler.Get(xml, "x", 0f), DecalRegistryHandler.Get(xml, "y", 0f), DecalRegistryHandler.Get(xml, "w", 16f),
                        DecalRegistryHandler.Get(xml, "h", 16f), DecalRegistryHandler.Get(xml, "surfaceSoundIndex", 14),
                        DecalRegistryHandler.GetBool(xml, "blockWaterfalls", true), DecalRegistryHandler.GetBool(xml, "safe", true));
                    break;
                case "staticMover":
                    decal.MakeStaticMover(DecalRegistryHandler.Get(xml, "x", 0), DecalRegistryHandler.Get(xml, "y", 0), DecalRegistryHandler.Get(xml, "w", 16),
                        DecalRegistryHandler.Get(xml, "h", 16), DecalRegistryHandler.GetBool(xml, "jumpthrus"));
                    break;
                default:
                    if (PropertyHandlers.TryGetValue(name, out var make)) {
                        var handler = make();
                        handler.Parse(xml);
                        handler.ApplyTo(decal);
                    } else Console.WriteLine($"[decalregistry] unknown property {name}");
                    break;
            }
        }

        private static int[] Frames(XmlAttributeCollection xml, string name) => Calc.ReadCSVIntWithTricks(DecalRegistryHandler.GetString(xml, name, ""));
    }
}
