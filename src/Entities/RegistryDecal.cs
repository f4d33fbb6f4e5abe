/*
 * Lets a map place a decal whose behaviours are chosen and tuned from entity data rather than from
 * a decal registry entry. The constructor reads two comma-separated lists: "apply" names features,
 * and "change" holds registry;variable;value triples. Awake turns on each applied feature by
 * calling a Decal or extension Make method with default arguments, then uses the triples to patch
 * the components it added directly. For the Decal methods hooked in Load, the hooks swap in values
 * from the decal's triples before the original method runs. Load must run before any such decal
 * wakes, and Unload removes the same hooks.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.TorsaNix.Registry.Components;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities;

[CustomEntity("TorsaNix/RegistryDecal")]
[TrackedAs(typeof(Decal))]
class RegistryDecal : Decal
{
    /// <summary>
    /// One parsed entry of the "change" list. registry picks the feature (for example "solid" or
    /// "bloom"), variable picks a setting within it, and value stays raw text until the code that
    /// reads it parses it to the type it needs.
    /// </summary>
    public struct RegistryAttribute
    {
        public string registry;
        public string variable;
        public string value;
        public RegistryAttribute(string registry, string variable, string value)
        {
            this.registry = registry; this.variable = variable; this.value = value;
        }
    }
    /// <summary>
    /// Filled once in the constructor. Awake reads it, and so do the static hooks, which reach it
    /// through the Decal instance they receive.
    /// </summary>
    public List<RegistryAttribute> attributeList = new List<RegistryAttribute>();
    /// <summary>
    /// Feature names in the order given. Awake applies them in this order, so a name listed twice
    /// runs its Make call twice.
    /// </summary>
    public List<string> applyList = new List<string>();

    /// <summary>
    /// Each hook wraps one Decal setup method and changes arguments only when the instance is a
    /// RegistryDecal, so ordinary decals pass through unchanged.
    /// </summary>
    public static void Load()
    {
        On.Celeste.Decal.MakeBanner += modMakeBanner;
        On.Celeste.Decal.MakeAnimation += modMakeAnimation;
        On.Celeste.Decal.MakeFlagSwap += modMakeFlagSwap;
        On.Celeste.Decal.MakeMirror_string_bool += modMakeMirror;
        On.Celeste.Decal.MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array += modMakeScared;
        On.Celeste.Decal.MakeSolid_float_float_float_float_int_bool_bool += modMakeSolid;
        On.Celeste.Decal.MakeStaticMover += modMakeStaticMover;
        On.Celeste.Decal.CreateSmoke += modCreateSmoke;
    }
    /// <summary>
    /// Must detach exactly the delegates that Load attached.
    /// </summary>
    public static void Unload()
    {
        On.Celeste.Decal.MakeBanner -= modMakeBanner;
        On.Celeste.Decal.MakeAnimation -= modMakeAnimation;
        On.Celeste.Decal.MakeFlagSwap -= modMakeFlagSwap;
        On.Celeste.Decal.MakeMirror_string_bool -= modMakeMirror;
        On.Celeste.Decal.MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array -= modMakeScared;
        On.Celeste.Decal.MakeSolid_float_float_float_float_int_bool_bool -= modMakeSolid;
        On.Celeste.Decal.MakeStaticMover -= modMakeStaticMover;
        On.Celeste.Decal.CreateSmoke -= modCreateSmoke;
    }
    public RegistryDecal(EntityData data, Vector2 offset) : base(data.Attr("texture", ""), data.Position + offset, new Vector2(data.Float("scaleX"), data.Float("scaleY")), data.Int("depth"))
    {
        Color = data.HexColor("color");
        // The entity data gives rotation in degrees; Rotation is stored in radians.
        Rotation = Calc.ToRad(data.Float("rotation"));

        string apply = data.Attr("apply", "");
        if (!string.IsNullOrWhiteSpace(apply))
        {
            // Names are kept exactly as split, spaces included, and Awake matches them by exact
            // string.
            foreach (string a in apply.Split(','))
                applyList.Add(a);
        }

        string attributes = data.Attr("change", "");
        if (!string.IsNullOrWhiteSpace(attributes))
        {
            // Each entry needs three ';'-separated parts. For example,
            // "solid;w;32,bloom;alpha;0.5" yields ("solid","w","32") and ("bloom","alpha","0.5").
            foreach (string a in attributes.Split(','))
            {
                string[] s = a.Split(';');
                attributeList.Add(new RegistryAttribute(s[0], s[1], s[2]));
                // This entry takes effect at once rather than through a hook. Only the first and
                // third parts matter, so "animationSpeed;x;12" sets a speed of 12. The entry also
                // stays in attributeList, but no hook or Awake branch reads that registry.
                if (s[0] == "animationSpeed")
                    AnimationSpeed = float.Parse(s[2]);
            }
        }
    }
    /// <summary>
    /// The applied features run first so that the components the second loop fetches with Get
    /// already exist. base.Awake runs last.
    /// </summary>
    public override void Awake(Scene scene)
    {
        foreach (string attribute in applyList)
        {
            Logger.Log("torsanix", attribute);
            switch (attribute)
            {
                // All arguments in these calls are defaults. For the Decal methods hooked in Load,
                // matching triples override them. No hook in this class touches the torsanix.*
                // calls, and the second loop patches only bloom, light, lightOcclude and sound.
                case "floaty":
                    { MakeFloaty(); } break;
                case "overlay":
                    { MakeOverlay(); } break;
                case "smoke":
                    { CreateSmoke(Vector2.Zero, false); } break;
                case "solid":
                    { MakeSolid(0f, 0f, 16f, 16f, 14, true, true); } break;
                case "bloom":
                    { Add(new BloomPoint(1f, 1f)); } break;
                case "light":
                    { Add(new VertexLight(Vector2.Zero, Color.White, 1f, 16, 24)); } break;
                case "lightOcclude":
                    { Add(new LightOcclude(new Rectangle(0, 0, 16, 16), 1f)); } break;
                case "staticMover":
                    { MakeStaticMover(0, 0, 16, 16, false); } break;
                case "sound":
                    { Add(new SoundSource()); } break;
                case "randomizeFrame":
                    { RandomizeStartingFrame(); } break;
                // Uses the lowercased decal Name, minus its first seven characters, as the mirror
                // path. A triple can change only keepOffsetsClose.
                case "mirror":
                    { MakeMirror(Name.ToLower().Substring(7), false); } break;
                // Starts with no flag and the decal's own Name as both textures; "flagSwap"
                // triples supply flag, offPath and onPath.
                case "flagSwap":
                    { MakeFlagSwap(null, Name, Name); } break;
                case "banner":
                    { MakeBanner(1f, 1f, 1, 1f, false, 0f, false); } break;
                case "torsanix.rotate":
                    { this.MakeRotate(0f, 0f, 0f, 0f, 0f, false, ""); } break;
                case "torsanix.oscillate":
                    { this.MakeOscillate(new SineWave(0f, (float)Math.PI / 2f), false, "", "", false, 0f); } break;
                case "torsanix.pendulum":
                    { this.MakePendulum(new SineWave(0f, (float)Math.PI / 2f), false, "", (float)Math.PI / 4f); } break;
                case "torsanix.fade":
                    { this.MakeFade(1f, 0f, "", new SineWave(0f, (float)Math.PI / 2f), false, "", 0f, 0f, false); } break;
                case "torsanix.aim":
                    { this.MakeAim(false, "", false, false, "", false, 1f); } break;
                case "torsanix.playerAttach":
                    { this.MakePlayerAttach(0f, 0f, 1f, 1f, false, false, false, false, ""); } break;
                case "torsanix.debris":
                    { MTexture texture = textures[0];
                        this.MakeDebrisSpawner(texture, "event:/game/general/debris_dirt", false, false, false, "", false); } break;
                case "torsanix.move":
                    { this.MakeMove(0f, false, 1f, 1f); } break;
                case "torsanix.cameraAttach":
                    { this.MakeCameraAttach(0f, 0f, ""); } break;
                case "torsanix.mouseAttach":
                    { this.MakeMouseAttach(0f, 0f, ""); } break;
                case "torsanix.animateOnFlag":
                    { this.MakeAnimateOnFlag(false, ""); } break;
                case "torsanix.shake":
                    { this.MakeShake(0f, 1f, 1f, ""); } break;
                case "torsanix.global":
                    { this.MakeGlobal(false, false, false, ""); } break;
                case "torsanix.randomize":
                    { this.MakeRandom(false, false, false, "", 1, 0f, 1f, true, false, 12f, 12f); } break;
                case "torsanix.depthChange":
                    { this.MakeDepthChange(1f, -1f, new SineWave(0f, (float)Math.PI / 2f), false, "", false, false); } break;
                case "torsanix.wobble":
                    { this.MakeWobble(new SineWave(0f, (float)Math.PI / 2f), false, "", 0f, 0f); } break;
                case "torsanix.animateOnMotion":
                    { this.MakeAnimateOnMotion(1f, 1f, 0f, true); } break;
            }
        }
        // The pattern match skips any triple whose component is missing. Triples meant for the
        // hooked methods match no branch here. When two triples name the same setting, the later
        // one wins.
        foreach (RegistryAttribute attribute in attributeList)
        {
            if (attribute.registry == "bloom" && Get<BloomPoint>() is { } b)
            {
                switch (attribute.variable)
                {
                    case "offsetX": { b.Position.X = float.Parse(attribute.value); } break;
                    case "offsetY": { b.Position.Y = float.Parse(attribute.value); } break;
                    case "alpha": { b.Alpha = float.Parse(attribute.value); } break;
                    case "radius": { b.Radius = float.Parse(attribute.value); } break;
                }
            }
            if (attribute.registry == "light" && Get<VertexLight>() is { } l)
            {
                switch (attribute.variable)
                {
                    case "offsetX": { l.position.X = float.Parse(attribute.value); } break;
                    case "offsetY": { l.position.Y = float.Parse(attribute.value); } break;
                    case "alpha": { l.Alpha = float.Parse(attribute.value); } break;
                    // startFade and endFade set the light's start and end radius and are parsed as
                    // integers.
                    case "startFade": { l.startRadius = int.Parse(attribute.value); } break;
                    case "endFade": { l.endRadius = int.Parse(attribute.value); } break;
                    case "color": { l.Color = Calc.HexToColor(attribute.value); } break;
                }
            }
            if (attribute.registry == "lightOcclude" && Get<LightOcclude>() is { } o)
            {
                // Rectangle is a struct, so editing r leaves the component untouched. The edited
                // bounds and alpha take effect by removing the old LightOcclude and adding a fresh
                // one.
                Rectangle r = o.bounds.Value;
                float a = o.Alpha;
                switch (attribute.variable)
                {
                    case "x": { r.X = int.Parse(attribute.value); } break;
                    case "y": { r.Y = int.Parse(attribute.value); } break;
                    case "width": { r.Width = int.Parse(attribute.value); } break;
                    case "height": { r.Height = int.Parse(attribute.value); } break;
                    case "alpha": { a = float.Parse(attribute.value); } break;
                }
                Remove(o);
                Add(new LightOcclude(r, a));
            }
            if (attribute.registry == "sound" && Get<SoundSource>() is { } s)
            {
                switch (attribute.variable)
                {
                    // The sound source's event name is the only setting exposed.
                    case "event": { s.EventName = attribute.value; } break;
                }
            }
        }
        base.Awake(scene);
    }
    /// <summary>
    /// Each hook follows the same pattern. It scans every triple of one registry in list order and
    /// overwrites the matching argument, so "banner;speed;1,banner;speed;3" passes on a speed of 3.
    /// Unknown variables are ignored, and the original method always runs.
    /// </summary>
    static void modMakeBanner(On.Celeste.Decal.orig_MakeBanner orig, Decal self, float speed, float amplitude, int sliceSize, float sliceSinIncrement, bool easeDown, float offset, bool onlyIfWindy)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "banner")
                {
                    switch (attribute.variable)
                    {
                        case "speed": { speed = float.Parse(attribute.value); } break;
                        case "amplitude": { amplitude = float.Parse(attribute.value); } break;
                        case "sliceSize": { sliceSize = int.Parse(attribute.value); } break;
                        case "sliceSinIncrement": { sliceSinIncrement = float.Parse(attribute.value); } break;
                        case "easeDown": { easeDown = bool.Parse(attribute.value); } break;
                        case "offset": { offset = float.Parse(attribute.value); } break;
                        case "onlyIfWindy": { onlyIfWindy = bool.Parse(attribute.value); } break;
                    }
                }
            }
        }
        orig(self, speed, amplitude, sliceSize, sliceSinIncrement, easeDown, offset, onlyIfWindy);
    }
    /// <summary>
    /// Any "animation" triple replaces the whole frame list, whatever its variable part says. The
    /// value is read with Calc.ReadCSVIntWithTricks.
    /// </summary>
    static void modMakeAnimation(On.Celeste.Decal.orig_MakeAnimation orig, Decal self, int[] frames)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "animation")
                    frames = Calc.ReadCSVIntWithTricks(attribute.value);
            }
        }
        orig(self, frames);
    }
    static void modMakeFlagSwap(On.Celeste.Decal.orig_MakeFlagSwap orig, Decal self, string flag, string offPath, string onPath)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "flagSwap")
                {
                    switch (attribute.variable)
                    {
                        case "flag": { flag = attribute.value; } break;
                        case "offPath": { offPath = attribute.value; } break;
                        case "onPath": { onPath = attribute.value; } break;
                    }
                }
            }
        }
        orig(self, flag, offPath, onPath);
    }
    /// <summary>
    /// The variable part is ignored here too: any "mirror" triple sets keepOffsetsClose, and the
    /// path itself cannot be changed.
    /// </summary>
    static void modMakeMirror(On.Celeste.Decal.orig_MakeMirror_string_bool orig, Decal self, string path, bool keepOffsetsClose)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "mirror")
                    keepOffsetsClose = bool.Parse(attribute.value);
            }
        }
        orig(self, path, keepOffsetsClose);
    }
    /// <summary>
    /// The four frame lists are parsed the same way as the "animation" value. The two ranges are
    /// parsed as integers.
    /// </summary>
    static void modMakeScared(On.Celeste.Decal.orig_MakeScaredAnimation_int_int_Int32Array_Int32Array_Int32Array_Int32Array orig, Decal self, int hideRange, int showRange, int[] idleFrames, int[] hiddenFrames, int[] showFrames, int[] hideFrames)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "scared")
                {
                    switch (attribute.variable)
                    {
                        case "hideRange": { hideRange = int.Parse(attribute.value); } break;
                        case "showRange": { showRange = int.Parse(attribute.value); } break;
                        case "idleFrames": { idleFrames = Calc.ReadCSVIntWithTricks(attribute.value); } break;
                        case "hiddenFrames": { hiddenFrames = Calc.ReadCSVIntWithTricks(attribute.value); } break;
                        case "showFrames": { showFrames = Calc.ReadCSVIntWithTricks(attribute.value); } break;
                        case "hideFrames": { hideFrames = Calc.ReadCSVIntWithTricks(attribute.value); } break;
                    }
                }
            }
        }
        orig(self, hideRange, showRange, idleFrames, hiddenFrames, showFrames, hideFrames);
    }
    /// <summary>
    /// The coordinates and size replace the defaults of 0, 0, 16 and 16 that Awake passes for
    /// "solid".
    /// </summary>
    static void modMakeSolid(On.Celeste.Decal.orig_MakeSolid_float_float_float_float_int_bool_bool orig, Decal self, float x, float y, float w, float h, int surfaceSoundIndex, bool blockWaterfalls, bool safe)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "solid")
                {
                    switch (attribute.variable)
                    {
                        case "x": { x = float.Parse(attribute.value); } break;
                        case "y": { y = float.Parse(attribute.value); } break;
                        case "w": { w = float.Parse(attribute.value); } break;
                        case "h": { h = float.Parse(attribute.value); } break;
                        case "surfaceSoundIndex": { surfaceSoundIndex = int.Parse(attribute.value); } break;
                        case "blockWaterfalls": { blockWaterfalls = bool.Parse(attribute.value); } break;
                        case "safe": { safe = bool.Parse(attribute.value); } break;
                    }
                }
            }
        }
        orig(self, x, y, w, h, surfaceSoundIndex, blockWaterfalls, safe);
    }
    /// <summary>
    /// Integer counterpart of the solid hook, starting from Awake's 16x16 box at the origin.
    /// </summary>
    static void modMakeStaticMover(On.Celeste.Decal.orig_MakeStaticMover orig, Decal self, int x, int y, int w, int h, bool jumpthrus)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "staticMover")
                {
                    switch (attribute.variable)
                    {
                        case "x": { x = int.Parse(attribute.value); } break;
                        case "y": { y = int.Parse(attribute.value); } break;
                        case "w": { w = int.Parse(attribute.value); } break;
                        case "h": { h = int.Parse(attribute.value); } break;
                        case "jumpthrus": { jumpthrus = bool.Parse(attribute.value); } break;
                    }
                }
            }
        }
        orig(self, x, y, w, h, jumpthrus);
    }
    /// <summary>
    /// offsetX and offsetY each replace one component, so setting only offsetY keeps the caller's
    /// X, which is zero when the call comes from Awake.
    /// </summary>
    static void modCreateSmoke(On.Celeste.Decal.orig_CreateSmoke orig, Decal self, Vector2 offset, bool inbg)
    {
        if (self is RegistryDecal d)
        {
            foreach (RegistryAttribute attribute in d.attributeList)
            {
                if (attribute.registry == "smoke")
                {
                    switch (attribute.variable)
                    {
                        case "offsetX": { offset.X = float.Parse(attribute.value); } break;
                        case "offsetY": { offset.Y = float.Parse(attribute.value); } break;
                        case "inbg": { inbg = bool.Parse(attribute.value); } break;
                    }
                }
            }
        }
        orig(self, offset, inbg);
    }
}
