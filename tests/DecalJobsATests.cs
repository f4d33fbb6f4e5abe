/*
 * Exercises decal registry properties, both the game's and the torsanix ones. Each test writes
 * registry entries with Play.Registry, loads a room whose foreground decals use them, steps frames
 * with Play.Run and then checks each decal's position, rotation, scale, colour, textures and
 * components. Most expected values fit each run frame lasting 1/60 s, so 30 frames are half a
 * second. Decals are found by texture name, so each test gives every decal its own texture, and
 * tests that read frames register their textures with Frames before loading the map.
 */
using System;
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class DecalJobsATests {
    /// <summary>
    /// Builds a foreground decal whose texture is a/t; extra attributes such as scale or rotation
    /// go through more.
    /// </summary>
    static string Dec(string t, int x = 100, int y = 60, string more = "") => $"<decal texture=\"a/{t}\" x=\"{x}\" y=\"{y}\" {more}/>";
    static string Reg(string t, string props) => $"<decal path=\"a/{t}\">{props}</decal>";
    /// <summary>
    /// Sets the registry before loading the room, adds the player spawn and any extra entities, and
    /// puts the decals under fgdecals.
    /// </summary>
    static void Map(string reg, string decals, string ents = "") {
        Play.Registry(reg);
        Play.Map(Play.Spawn + ents, more: $"<fgdecals>{decals}</fgdecals>");
    }
    /// <summary>
    /// Returns the first decal whose name is decals/a/ plus t; with two decals of one texture, the
    /// one earlier in Entities wins.
    /// </summary>
    static Decal D(string t) => Play.Level.Entities.OfType<Decal>().First(d => d.Name == "decals/a/" + t);
    /// <summary>
    /// Reads a field by name from the decal's first component whose type name matches;
    /// GetField(string) finds only public fields.
    /// </summary>
    static object F(string t, string comp, string field) {
        var c = D(t).Components.First(c => c.GetType().Name == comp);
        return c.GetType().GetField(field).GetValue(c);
    }
    /// <summary>
    /// Lists the recorded Make calls as "Method Args" joined by |, so an expected string that ends
    /// in | also proves that another call follows.
    /// </summary>
    static string Calls(Decal d) => string.Join("|", d.Components.OfType<Decal.MakeCall>().Select(c => c.Method + " " + c.Args));
    /// <summary>
    /// Gives the angle from the decal's position to a point, which is the rotation an aiming decal
    /// should reach.
    /// </summary>
    static float Toward(string t, Vector2 at) => Calc.Angle(at - D(t).Position);
    static void Near(Vector2 a, Vector2 b) => Assert.True(Vector2.Distance(a, b) < 0.01f, $"{a} {b}");
    /// <summary>
    /// Registers n 8x8 textures, name0 to name(n-1), so that frame-based properties find textures.
    /// </summary>
    static void Frames(string name, int n) {
        for (int i = 0; i < n; i++) GFX.Game[$"decals/a/{name}{i}"] = new MTexture($"decals/a/{name}{i}", 8, 8);
    }

    // J13: apply adds the game's and torsanix behaviours; change entries reach the hooked Make methods; an unknown name only logs.
    [Fact]
    public void RegistryDecalApplyAndChange() {
        // nope names no behaviour, so the test expects it to be logged at Verbose level and
        // skipped.
        string apply = "banner,solid,staticMover,smoke,mirror,flagSwap,floaty,torsanix.rotate,torsanix.randomize,nope";
        // Each change entry is name;attribute;value, and entries are separated by commas; the °
        // suffix marks degrees.
        string change = "banner;speed;3,banner;onlyIfWindy;true,solid;w;24,staticMover;jumpthrus;true,smoke;offsetY;-4,smoke;inbg;true,mirror;keepOffsetsClose;true,"
            + "flagSwap;flag;door,animation;frames;1,scared;hideRange;40,torsanix.rotate;speed;180°,torsanix.randomize;colors;00ff00,animationSpeed;x;30";
        Map(Reg("reg", "<animation frames=\"0\"/><scared hideRange=\"10\" showRange=\"20\"/>"), Dec("reg", 160),
            $"<entity name=\"TorsaNix/RegistryDecal\" id=\"7\" x=\"100\" y=\"60\" texture=\"a/reg\" scaleX=\"1\" scaleY=\"1\" apply=\"{apply}\" change=\"{change}\"/>");
        var rd = D("reg");
        // The RegistryDecal entity gives a subclass of Decal. It comes before the plain decal at x
        // 160 in Entities, which both D and Last below rely on.
        Assert.NotEqual(typeof(Decal), rd.GetType());
        string calls = Calls(rd);
        // The changed frames=1 and hideRange=40 replace the registry's 0 and 10, while showRange
        // keeps the registry's 20; the other expected strings show the changed values next to the
        // defaults that each Make call receives.
        foreach (var c in new[] { "MakeAnimation frames=1|", "MakeScaredAnimation hideRange=40 showRange=20 ",
            "MakeBanner speed=3 amplitude=1 sliceSize=1 sliceSinIncrement=1 easeDown=False offset=0 onlyIfWindy=True",
            "MakeSolid x=0 y=0 w=24 h=16 surfaceSoundIndex=14", "MakeStaticMover x=0 y=0 w=16 h=16 jumpthrus=True",
            "CreateSmoke offset=0,-4 inbg=True", "MakeMirror path=a/reg keepOffsetsClose=True", "MakeFlagSwap flag=door offPath=decals/a/reg onPath=decals/a/reg", "MakeFloaty" })
            Assert.Contains(c, calls);
        // The plain decal with the same texture keeps the registry's values, so the changes reach
        // only the RegistryDecal.
        Assert.StartsWith("MakeAnimation frames=0|MakeScaredAnimation hideRange=10 ", Calls(Play.Level.Entities.OfType<Decal>().Last()));
        Assert.NotNull(rd.solid);
        Assert.Equal(30f, rd.AnimationSpeed);
        // colors 00ff00 is pure green, which XNA calls Lime.
        Assert.Equal(Color.Lime, rd.Color);
        Assert.Contains("[log] Verbose torsanix: nope", Play.Out);
        Play.Run(30);
        // At 180° per second, 30 frames give 90°, which is π/2.
        Assert.Equal(MathF.PI / 2, rd.Rotation, 0.01);
    }

    // J14: turns at its speed (degrees with °, else radians), more with player speed and wind, in steps of delay; canFlip reverses a mirrored one.
    [Fact]
    public void Rotate() {
        Map(Reg("deg", "<torsanix.rotate speed=\"90°\"/>") + Reg("rad", "<torsanix.rotate speed=\"1.5\"/>") + Reg("flip", "<torsanix.rotate speed=\"90°\" canFlip=\"true\"/>")
            + Reg("run", "<torsanix.rotate addX=\"33\"/>") + Reg("wind", "<torsanix.rotate addWind=\"100\"/>") + Reg("step", "<torsanix.rotate speed=\"1\" delay=\"0.25\"/>"),
            Dec("deg") + Dec("rad") + Dec("flip", more: "scaleX=\"-1\"") + Dec("run") + Dec("wind") + Dec("step"));
        // addWind reads the level's wind, here 2 to the right.
        Play.Level.Wind = new Vector2(2, 0);
        // Records the step decal's rotation each frame; with delay 0.25 it changes only in steps,
        // so 30 frames give just two distinct values.
        var steps = Enumerable.Range(0, 30).Select(_ => { Play.Run(1); return D("step").Rotation; }).Distinct().ToList();
        // 90° per second over 30 frames is 45°, π/4; the plain number 1.5 is read as radians and
        // gives 0.75.
        Assert.Equal(MathF.PI / 4, D("deg").Rotation, 0.001);
        Assert.Equal(0.75f, D("rad").Rotation, 0.001);
        // With scaleX -1, canFlip makes the decal turn the other way, to -π/4.
        Assert.Equal(-MathF.PI / 4, D("flip").Rotation, 0.001);
        Assert.Equal(1f, D("wind").Rotation, 0.001);
        // addX adds nothing while the player stands still; after 20 frames of running right the
        // rotation exceeds 1.
        Assert.Equal(0f, D("run").Rotation);
        Assert.Equal(2, steps.Count);
        // One step at speed 1 over a 0.25 s delay is 0.25 rad.
        Assert.InRange(steps[1] - steps[0], 0.249f, 0.27f);
        Play.Run(20, "R");
        Assert.True(D("run").Rotation > 1f);
    }

    // J15: the width follows the sine; noFlip and minWidth keep it positive and wide; backPath swaps to the back frames.
    [Fact]
    public void Oscillate() {
        Frames("front", 2);
        Frames("back", 3);
        Map(Reg("osc", "<torsanix.oscillate/>") + Reg("nf", "<torsanix.oscillate noFlip=\"true\" minWidth=\"0.5\"/>") + Reg("front", "<torsanix.oscillate backPath=\"decals/a/back\"/>"),
            Dec("osc") + Dec("nf", more: "scaleX=\"2\"") + Dec("front"));
        // The width follows a cosine with a period of 60 frames: 1 at the start, 0 after 15 frames
        // and -1 after 30.
        Assert.Equal(1f, D("osc").scale.X);
        Play.Run(15);
        Assert.Equal(0f, D("osc").scale.X, 0.01);
        // With noFlip, minWidth 0.5 and scaleX 2, the width bottoms out at 0.5 where osc reads 0.
        // It reads 2 where osc reads -1, so the sign is dropped and the decal's own scale is kept.
        Assert.Equal(0.5f, D("nf").scale.X);
        Play.Run(15);
        Assert.Equal(-1f, D("osc").scale.X, 0.01);
        Assert.Equal(2f, D("nf").scale.X, 0.01);
        // Where osc reads -1, front reads +1 but shows the three back frames; 30 frames later it
        // is back on its two front frames.
        Assert.Equal(1f, D("front").scale.X, 0.01);
        Assert.Equal(3, D("front").textures.Count);
        Play.Run(30);
        Assert.Equal(2, D("front").textures.Count);
    }

    // J16: points at the player, theo, or the tagged AimTarget (the first one when no tag matches); flips toward it; input aims; lerp eases.
    [Fact]
    public void Aim() {
        Map(Reg("pl", "<torsanix.aim/>") + Reg("theo", "<torsanix.aim theo=\"true\"/>") + Reg("tag", "<torsanix.aim targetTag=\"t2\"/>") + Reg("miss", "<torsanix.aim targetTag=\"x\"/>")
            + Reg("flip", "<torsanix.aim flipX=\"true\" flipY=\"true\"/>") + Reg("in", "<torsanix.aim input=\"true\"/>") + Reg("lerp", "<torsanix.aim lerp=\"0.1\"/>"),
            Dec("pl") + Dec("theo") + Dec("tag") + Dec("miss") + Dec("flip", 30) + Dec("in") + Dec("lerp", 200),
            "<theoCrystal id=\"3\" x=\"200\" y=\"160\"/><entity name=\"TorsaNix/AimTarget\" id=\"4\" x=\"40\" y=\"20\" width=\"16\" height=\"16\" targetTag=\"t1\"/>"
            + "<entity name=\"TorsaNix/AimTarget\" id=\"5\" x=\"300\" y=\"20\" targetTag=\"t2\"/>");
        Play.Run(1, "U");
        Assert.Equal(Toward("pl", Play.Player.Center), D("pl").Rotation, 0.001);
        Assert.Equal(Toward("theo", Play.Get<TheoCrystal>().Center), D("theo").Rotation, 0.001);
        Assert.Equal(Toward("tag", new Vector2(300, 20)), D("tag").Rotation, 0.001);
        // No target has the tag x, so the first AimTarget is used instead: it sits at 40,20 and is
        // 16 by 16, so its centre is 48,28.
        Assert.Equal(Toward("miss", new Vector2(48, 28)), D("miss").Rotation, 0.001);
        // The flip decal at x 30 mirrors horizontally and keeps rotation 0; after the run right it
        // is unflipped.
        Assert.Equal(new Vector2(-1, 1), D("flip").scale);
        Assert.Equal(0f, D("flip").Rotation);
        // Holding up aims the input decal at -π/2, since screen y grows downward; holding right
        // later gives 0.
        Assert.Equal(-MathF.PI / 2, D("in").Rotation, 0.001);
        float from = D("lerp").Rotation;
        Play.Run(50, "R");
        Assert.Equal(0f, D("in").Rotation, 0.001);
        float to = Toward("lerp", Play.Player.Center), now = D("lerp").Rotation;
        // With lerp 0.1 the decal has moved only part of the way from its first rotation toward
        // the player.
        Assert.True(to < now && now < from);
        Assert.Equal(new Vector2(1, 1), D("flip").scale);
    }

    // J17: swings ±angle/2 around its rotation, starting at the peak.
    [Fact]
    public void Pendulum() {
        Map(Reg("pen", "<torsanix.pendulum angle=\"60\"/>"), Dec("pen", more: "rotation=\"90\""));
        // angle 60 at rotation 90 starts at the peak, 90+30 = 120° or 2π/3. After 30 frames it is
        // at 60°, π/3, and 15 more frames bring it back through 90°, so one swing takes 60 frames.
        Assert.Equal(MathF.PI * 2 / 3, D("pen").Rotation, 0.001);
        Play.Run(30);
        Assert.Equal(MathF.PI / 3, D("pen").Rotation, 0.001);
        Play.Run(15);
        Assert.Equal(MathF.PI / 2, D("pen").Rotation, 0.01);
    }

    // J18: the drawn image is offset by amount along the rotation, scaled by width and height; the decal stays.
    [Fact]
    public void Move() {
        Map(Reg("mv", "<torsanix.move amount=\"4\" width=\"2\" height=\"0.5\"/>"), Dec("mv", more: "rotation=\"45\""));
        Play.Run(1);
        // The MoveImage component replaces the decal's image.
        Assert.Same(D("mv").image, D("mv").Components.First(c => c.GetType().Name == "MoveImage"));
        var delta = (Vector2)F("mv", "MoveImage", "PositionDelta");
        // Moving 4 along 45° gives 2√2 on each axis; width 2 and height 0.5 scale that to 4√2 and
        // √2.
        Assert.Equal(4 * MathF.Sqrt(2), delta.X, 0.001);
        Assert.Equal(MathF.Sqrt(2), delta.Y, 0.001);
        // Only the drawn image moves; the decal's position stays where the map put it.
        Assert.Equal(new Vector2(100, 60), D("mv").Position);
    }

    // J19: jumps to a new spot within width x height each delay and holds it in between.
    [Fact]
    public void Shake() {
        // rsh has no registry entry; the RegistryDecal applies shake itself and changes its delay
        // to 0.5.
        Map(Reg("sh", "<torsanix.shake delay=\"0.1\" width=\"3\" height=\"2\"/>"), Dec("sh"),
            "<entity name=\"TorsaNix/RegistryDecal\" id=\"7\" x=\"100\" y=\"60\" texture=\"a/rsh\" apply=\"torsanix.shake\" change=\"torsanix.shake;delay;0.5\"/>");
        var seen = new System.Collections.Generic.List<Vector2>();
        var seenChanged = new System.Collections.Generic.List<Vector2>();
        for (int i = 0; i < 60; i++) {
            Play.Run(1);
            seen.Add(D("sh").Position);
            seenChanged.Add(D("rsh").Position);
        }
        // Every spot stays within 3 across and 2 up or down of the map position 100,60.
        Assert.All(seen, p => Assert.True(Math.Abs(p.X - 100) <= 3 && Math.Abs(p.Y - 60) <= 2));
        // A new spot every 0.1 s over 60 frames gives about ten distinct positions; with a 0.5 s
        // delay there are two or three.
        Assert.InRange(seen.Distinct().Count(), 8, 11);
        Assert.InRange(seenChanged.Distinct().Count(), 2, 3);
    }

    // J20: random frame, flips, colour, rotation step, shrink; hidden by chance; animation speed and frame stepping; seeded gives the same each load.
    [Fact]
    public void Randomize() {
        Frames("fr", 4);
        Frames("anim", 3);
        string reg = Reg("fr", "<torsanix.randomize frame=\"true\" seeded=\"false\"/>") + Reg("look", "<torsanix.randomize flipX=\"true\" colors=\"ff0000, 0000ff\" rotations=\"4\" shrink=\"0.5\"/>")
            + Reg("no", "<torsanix.randomize chance=\"0\"/>") + Reg("anim", "<torsanix.randomize animation=\"true\" animationSpeedFrom=\"6\" animationSpeedTo=\"10\"/>")
            + Reg("rot", "<torsanix.randomize rotations=\"7\"/>");
        Map(reg, Dec("fr") + Dec("look") + Dec("no") + Dec("anim") + Dec("rot"));
        var look = D("look");
        // Saved to compare with a second load; look is seeded by default, while fr turns seeding
        // off.
        var first = (look.Rotation, look.scale, look.Color);
        Assert.False(D("no").Visible);
        Assert.False(D("fr").animated);
        // frame picks a starting frame among four, from 0 up to just below 4, and stops the
        // animation.
        Assert.InRange(D("fr").frame, 0f, 3.999f);
        Assert.Contains(look.Color, new[] { Color.Red, Color.Blue });
        // rotations 4 allows only multiples of π/2; rot below allows only multiples of τ/7 and
        // must not be 0 here.
        Assert.Equal(0f, MathF.Round(look.Rotation / (MathF.PI / 2)) * (MathF.PI / 2) - look.Rotation, 0.001);
        Assert.NotEqual(0f, D("rot").Rotation);
        Assert.Equal(0f, MathF.Round(D("rot").Rotation / (MathF.Tau / 7)) * (MathF.Tau / 7) - D("rot").Rotation, 0.001);
        // shrink 0.5 scales both axes alike to between 0.5 and 1; flipX may make X negative, hence
        // the Abs.
        Assert.InRange(Math.Abs(look.scale.X), 0.5f, 1f);
        Assert.Equal(Math.Abs(look.scale.X), look.scale.Y);
        Assert.InRange(D("anim").AnimationSpeed, 6f, 10f);
        Assert.Contains(D("anim").Components, c => c.GetType().Name == "Randomize");
        Map(reg, Dec("look"));
        // Loading the room again reproduces the seeded rotation, scale and colour.
        Assert.Equal(first, (D("look").Rotation, D("look").scale, D("look").Color));
    }

    // J21: alpha runs between alphaFrom and alphaTo by time; by a flag instantly or eased; by the player's distance either way; alphaFrom alone only tints.
    [Fact]
    public void Fade() {
        Map(Reg("sine", "<torsanix.fade alphaFrom=\"0.2\" alphaTo=\"0.8\"/>") + Reg("once", "<torsanix.fade alphaFrom=\"0.5\"/>")
            + Reg("inst", "<torsanix.fade alphaFrom=\"0.8\" alphaTo=\"0.2\" fadeFlag=\"f\" instant=\"true\"/>") + Reg("ease", "<torsanix.fade alphaFrom=\"0.8\" alphaTo=\"0.2\" fadeFlag=\"f\" speed=\"2\"/>")
            + Reg("far", "<torsanix.fade disappearDistance=\"16\" appearDistance=\"48\"/>") + Reg("near", "<torsanix.fade appearDistance=\"16\" disappearDistance=\"48\"/>")
            + Reg("close", "<torsanix.fade appearDistance=\"16\" disappearDistance=\"20\"/>"),
            Dec("sine") + Dec("once") + Dec("inst") + Dec("ease") + Dec("far", 56, 160) + Dec("near", 56, 160) + Dec("close", 57, 160));
        // alphaFrom 0.5 on its own sets alpha to 127 once and adds no Fade component.
        Assert.Equal(127, D("once").Color.A);
        Assert.DoesNotContain(D("once").Components, c => c.GetType().Name == "Fade");
        var alphas = Enumerable.Range(0, 60).Select(_ => { Play.Run(1); return D("sine").Color.A; }).ToList();
        // 0.2 and 0.8 of 255 are 51 and 204, the bounds reached over one 60-frame cycle.
        Assert.InRange(alphas.Min(), 50, 52);
        Assert.InRange(alphas.Max(), 203, 204);
        // With the flag off, inst sits at its alphaTo of 0.2; setting the flag moves it to 0.8, or
        // 204, within one frame.
        Assert.InRange(D("inst").Color.A, 50, 51);
        // Both distance decals start about halfway, near 127.
        Assert.Equal(127, D("far").Color.A, 1f);
        Assert.Equal(127, D("near").Color.A, 1f);
        Play.Level.Session.SetFlag("f");
        Play.Run(1);
        Assert.Equal(204, D("inst").Color.A);
        // ease at speed 2 is only part of the way after one frame and holds 204 from 20 frames
        // later on.
        Assert.InRange(D("ease").Color.A, 52, 200);
        Play.Run(20);
        for (int i = 0; i < 3; i++, Play.Run(1)) Assert.Equal(204, D("ease").Color.A);
        Play.Run(25, "R");
        // After running right, far has gone fully transparent, and near and close are nearly or
        // fully opaque; a dash and more running then bring far back to 255.
        Assert.Equal(0, D("far").Color.A);
        Assert.True(D("near").Color.A > 245);
        Assert.Equal(255, D("close").Color.A);
        Play.Run(1, "RX");
        Play.Run(30, "R");
        Assert.Equal(255, D("far").Color.A);
    }

    // J22: the scale swings by width and height with the sine.
    [Fact]
    public void Wobble() {
        Map(Reg("wob", "<torsanix.wobble width=\"0.2\" height=\"0.1\"/>"), Dec("wob"));
        // width 0.2 and height 0.1 swing the scale from 1.2,1.1 at the start to 0.8,0.9 after 30
        // frames, which is half a cycle.
        Near(new Vector2(1.2f, 1.1f), D("wob").scale);
        Play.Run(30);
        Near(new Vector2(0.8f, 0.9f), D("wob").scale);
    }

    // Flag gating: each property holds still until its flag is set.
    [Fact]
    public void FlagsGate() {
        // Each entry is completed with ="go"; rotate, shake and aim read flag, and the others read
        // updateFlag.
        var props = new[] { "rotate speed=\"9\" flag", "oscillate updateFlag", "pendulum updateFlag", "shake flag", "wobble width=\"0.5\" updateFlag",
            "fade alphaTo=\"0.5\" updateFlag", "aim flag" };
        Map(string.Concat(props.Select((p, i) => Reg("g" + i, $"<torsanix.{p}=\"go\"/>"))), string.Concat(props.Select((_, i) => Dec("g" + i))));
        // Takes a snapshot of each gated decal's position, rotation, scale and colour as one
        // string.
        string[] State() => props.Select((_, i) => { var d = D("g" + i); return $"{d.Position}{d.Rotation}{d.scale}{d.Color}"; }).ToArray();
        var start = State();
        Assert.Equal(0f, D("g6").Rotation);
        Play.Run(20);
        Assert.Equal(start, State());
        Play.Level.Session.SetFlag("go");
        Play.Run(20);
        // Once the flag is set, every decal's snapshot must differ from its starting one.
        Assert.All(State().Zip(start), s => Assert.NotEqual(s.Second, s.First));
    }
}
