/*
 * Tests the decal registry handlers whose names start with torsanix. by writing a registry of
 * <decal> entries, building a one-room map with matching fgdecals, stepping frames with held keys,
 * and then asserting on the Decal entities that result. Reg and Dec build the registry and map XML
 * for textures under b/. Map writes the registry before it loads the map, so the entries exist
 * when the level builds its decals. D and Count find a decal by its name, which is the texture
 * path with decals/ in front. Debris finds the pieces made when a decal breaks. Every test works
 * through the static Play host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class DecalJobsBTests {
    /// <summary>
    /// Builds one fgdecal element; more carries extra attributes such as scale, rotation, colour or
    /// depth, placed before the closing slash.
    /// </summary>
    static string Dec(string t, int x, int y, string more = "") => $"<decal texture=\"b/{t}\" x=\"{x}\" y=\"{y}\" {more}/>";
    static string Reg(string t, string props) => $"<decal path=\"b/{t}\">{props}</decal>";
    /// <summary>
    /// The registry is written first so its entries are in place when the level creates its
    /// fgdecals; w widens the room for tests that need the camera to scroll.
    /// </summary>
    static void Map(string reg, string decals, string ents = "", int w = 320) {
        Play.Registry(reg);
        Play.Map(Play.Spawn + ents, more: $"<fgdecals>{decals}</fgdecals>", w: w);
    }
    /// <summary>
    /// Returns null when no decal with that texture remains, which the debris tests use to prove
    /// removal; when there are several, only the first is returned.
    /// </summary>
    static Decal D(string t) => Play.Level.Entities.OfType<Decal>().FirstOrDefault(d => d.Name == "decals/b/" + t);
    static int Count(string t) => Play.Level.Entities.OfType<Decal>().Count(d => d.Name == "decals/b/" + t);
    /// <summary>
    /// Matches by type name and returns a fresh list on each read, so a list held by a test does
    /// not change as pieces fade.
    /// </summary>
    static List<Entity> Debris => Play.Level.Entities.Where(e => e.GetType().Name == "DecalDebris").ToList();
    static void Set(string flag, bool on = true) => Play.Level.Session.SetFlag(flag, on);

    // J23: depth follows the sine's sign, or the player's side; updateFlag gates it.
    [Fact]
    public void DepthChange() {
        // All three registry decals share one spot: dep swings freely, side follows the player's
        // side, and gate updates only while g is on. The RegistryDecal adds rside, whose change
        // entry turns relativeX on.
        Map(Reg("dep", "<torsanix.depthChange depthFrom=\"5\" depthTo=\"-5\"/>") + Reg("side", "<torsanix.depthChange relativeX=\"true\" depthFrom=\"7\" depthTo=\"-7\"/>")
            + Reg("gate", "<torsanix.depthChange depthFrom=\"5\" depthTo=\"-5\" updateFlag=\"g\"/>"),
            Dec("dep", 100, 60) + Dec("side", 100, 60) + Dec("gate", 100, 60),
            "<entity name=\"TorsaNix/RegistryDecal\" id=\"7\" x=\"100\" y=\"60\" texture=\"b/rside\" apply=\"torsanix.depthChange\" change=\"torsanix.depthChange;relativeX;true\"/>");
        // Before any frame, the depth is depthFrom.
        Assert.Equal(5, D("dep").Depth);
        Play.Run(30);
        Assert.Equal(-5, D("dep").Depth);
        // gate has not updated because g is still off, so it keeps depthFrom 5.
        Assert.Equal(5, D("gate").Depth);
        // The player still stands left of x 100, so side keeps depthFrom 7.
        Assert.Equal(7, D("side").Depth);
        Set("g");
        Play.Run(30);
        Assert.Equal(-5, D("gate").Depth);
        // Another 30 frames bring the sign back to positive, so dep returns to 5.
        Assert.Equal(5, D("dep").Depth);
        Play.Run(60, "R");
        Assert.True(Play.Player.X > 100);
        Assert.Equal(-7, D("side").Depth);
        // rside has no depth values of its own, and it reads -1 once the player is past it.
        Assert.Equal(-1, D("rside").Depth);
    }

    // J24: follows the player with offsets, multipliers, facing, hair offset, copied scale; preSpawn and flag; the spawn point without a player.
    [Fact]
    public void PlayerAttach() {
        // hat follows with a -12 Y offset, flips with facing, moves with the hair and copies the
        // sprite scale. half takes half of the player's X travel and none of the Y travel, and
        // preSpawn lets it move during the intro. fl follows only while f is on.
        Map(Reg("hat", "<torsanix.playerAttach offsetY=\"-12\" facing=\"true\" hairOffset=\"true\" copyScale=\"true\"/>")
            + Reg("half", "<torsanix.playerAttach multiplierX=\"0.5\" multiplierY=\"0\" preSpawn=\"true\"/>") + Reg("fl", "<torsanix.playerAttach flag=\"f\"/>"),
            Dec("hat", 100, 100) + Dec("half", 200, 40) + Dec("fl", 150, 50));
        Play.Run(10);
        // Ten frames in, the player is still in the respawn intro.
        Assert.Equal(Player.StIntroRespawn, Play.Player.StateMachine.State);
        Assert.Equal(new Vector2(100, 100), D("hat").Position);
        // half already follows during the intro: 200 + (24 - 200) * 0.5 = 112, and multiplierY 0
        // keeps Y at 40; hat, without preSpawn, stays put.
        Assert.Equal(new Vector2(112, 40), D("half").Position);
        Play.Run(50, "R");
        var p = Play.Player;
        Assert.Equal(p.Position + new Vector2(0, -12), D("hat").Position);
        // The travel is measured from the decal's own start, so the result is base + (player -
        // base) * multiplier, not player + offset.
        Assert.Equal(new Vector2(200 + (p.X - 200) / 2, 40), D("half").Position);
        // A jump frame makes the sprite scale differ from one, which makes the copied scale
        // visible.
        Play.Run(1, "RJ");
        Assert.Equal(p.Sprite.Scale, D("hat").scale);
        Assert.NotEqual(Vector2.One, D("hat").scale);
        Play.Run(60, "L");
        Play.Run(10, "D");
        // After turning left and ducking, the hair offset lowers the hat by 3 px (-12 becomes -9),
        // and facing left flips its X scale.
        Assert.Equal(p.Position + new Vector2(0, -9), D("hat").Position);
        Assert.Equal(new Vector2(-1, 1), D("hat").scale);
        // fl has not moved while f is off.
        Assert.Equal(new Vector2(150, 50), D("fl").Position);
        Set("f");
        Play.Run(1);
        Assert.Equal(p.Position, D("fl").Position);
        p.Die(Vector2.Zero);
        Play.Run(2);
        Assert.Null(Play.Player);
        // With no player in the level, hat goes to the spawn point (24, 160) plus its -12 offset,
        // which gives (24, 148).
        Assert.Equal(new Vector2(24, 148), D("hat").Position);
    }

    // J25: stays at the camera's centre plus the offset; flag gates it.
    [Fact]
    public void CameraAttach() {
        // The room is 640 wide so that running right scrolls the camera.
        Map(Reg("hud", "<torsanix.cameraAttach offsetX=\"-150\" offsetY=\"-80\"/>") + Reg("fl", "<torsanix.cameraAttach flag=\"f\"/>"),
            Dec("hud", 10, 10) + Dec("fl", 10, 10), w: 640);
        Play.Run(200, "R");
        var cam = Play.Level.Camera.Position;
        Assert.True(cam.X > 50);
        // The camera position is floored. The centre lies at (160, 90) from the corner, and the
        // offset (-150, -80) leaves +10 on each axis.
        Assert.Equal(new Vector2(MathF.Floor(cam.X) + 10, MathF.Floor(cam.Y) + 10), D("hud").Position);
        // fl keeps its map position while f is off.
        Assert.Equal(new Vector2(10, 10), D("fl").Position);
        Set("f");
        Play.Run(1);
        cam = Play.Level.Camera.Position;
        // With no offset, fl lands exactly on the centre: 160 and 90 past the floored corner.
        Assert.Equal(new Vector2(MathF.Floor(cam.X) + 160, MathF.Floor(cam.Y) + 90), D("fl").Position);
    }

    // J26: a decal riding a dash block breaks into debris launched from the block's top; it lands with its sound and fades.
    [Fact]
    public void DebrisFromDestroyedSolid() {
        // The static mover box is 8x8 and starts 4 px left of and 4 px below the decal at (124,
        // 120). It spans y 124 to 132, so it overlaps the top of the dash block at y 128.
        Map(Reg("crate", "<staticMover x=\"-4\" y=\"4\" w=\"8\" h=\"8\"/><torsanix.debris/>"), Dec("crate", 124, 120),
            "<dashBlock id=\"5\" x=\"120\" y=\"128\" width=\"16\" height=\"32\"/>");
        Play.Run(76, "R");
        // Adding X to the run breaks the block; both the block and the decal riding it are gone
        // afterwards.
        Play.Run(14, "RX");
        Assert.Null(D("crate"));
        Assert.Null(Play.Get<DashBlock>());
        // One decal yields exactly one piece.
        var bit = Assert.Single(Debris);
        Play.Run(10);
        // Ten frames later the piece has risen and moved left of the decal's spot.
        Assert.True(bit.X < 124 && bit.Y < 120);
        Play.Run(200);
        Assert.Contains("[audio] event:/game/general/debris_dirt", Play.Out);
        Assert.Empty(Debris);
    }

    // J26: onDisable breaks on the solid's disable and hides the decal a frame later; without it only hides.
    [Fact]
    public void DebrisOnDisable() {
        string mover = "<staticMover x=\"-4\" y=\"4\" w=\"8\" h=\"8\"/>";
        // Both decals ride one 32-wide dash block; only on has onDisable.
        Map(Reg("on", mover + "<torsanix.debris onDisable=\"true\"/>") + Reg("off", mover + "<torsanix.debris/>"), Dec("on", 124, 120) + Dec("off", 144, 120),
            "<dashBlock id=\"5\" x=\"120\" y=\"128\" width=\"32\" height=\"32\"/>");
        Play.Run(1);
        // Disables the movers without destroying the block, so only the onDisable path can make
        // debris.
        Play.Get<DashBlock>().DisableStaticMovers();
        Play.Run(1);
        Assert.Single(Debris);
        // For one frame, on stays active after breaking, while off is hidden at once.
        Assert.True(D("on").Active);
        Assert.False(D("off").Visible);
        Play.Run(1);
        // A frame later, on is hidden and inactive, and no second piece has appeared.
        Assert.False(D("on").Visible || D("on").Active);
        Assert.Single(Debris);
    }

    // J26: breakFlag breaks away from the player or the boss; onlyDebris hides the decal; one added while its flag is set is removed; RegistryDecal's change entries reach it.
    [Fact]
    public void DebrisOnBreakFlag() {
        // pl and boss break on brk; pl is launched away from the player, and boss away from the
        // finalBoss at x 280. old breaks on done. The RegistryDecal rd gets breakFlag brk through
        // its change entry.
        Map(Reg("pl", "<torsanix.debris breakFlag=\"brk\" fromPlayer=\"true\"/>") + Reg("boss", "<torsanix.debris breakFlag=\"brk\" fromBadeline=\"true\" onlyDebris=\"true\"/>")
            + Reg("old", "<torsanix.debris breakFlag=\"done\"/>"), Dec("pl", 60, 100) + Dec("boss", 200, 60),
            "<finalBoss id=\"3\" x=\"280\" y=\"60\"/><entity name=\"TorsaNix/RegistryDecal\" id=\"7\" x=\"150\" y=\"60\" texture=\"b/rd\" apply=\"torsanix.debris\" change=\"torsanix.debris;breakFlag;brk\"/>");
        // onlyDebris hides boss from the start, before any break.
        Assert.False(D("boss").Visible);
        Play.Run(5);
        Set("brk");
        Play.Run(2);
        Assert.Empty(Play.Level.Entities.OfType<Decal>());
        // Sorted by X, the pieces come from pl at 60, rd at 150 and boss at 200.
        var bits = Debris.OrderBy(e => e.X).ToList();
        Assert.Equal(3, bits.Count);
        Play.Run(10);
        // pl's piece heads right and up, away from the player on its left.
        Assert.True(bits[0].X > 60 && bits[0].Y < 100);
        // boss's piece heads left, away from the boss on its right.
        Assert.True(bits[2].X < 200);
        Set("done");
        // A decal added while its flag is already set is removed on its first frame without making
        // debris, so the count stays at three.
        Play.Level.Add(new Decal("b/old", new Vector2(60, 100), Vector2.One, 0));
        Play.Run(1);
        Assert.Null(D("old"));
        Assert.Equal(3, Debris.Count);
    }

    // J27: a global decal survives the room change; the same decal coming back is not doubled; a name keeps one.
    [Fact]
    public void Global() {
        // star is global with no name, sun is global under the name sun, and moon has no entry at
        // all.
        Play.Registry(Reg("star", "<torsanix.global/>") + Reg("sun", "<torsanix.global name=\"sun\"/>"));
        // Each room has a floor three tiles high and a wall only on its outer side, so the player
        // can run from a into b and back.
        string rows(bool left) => string.Join("\n", Enumerable.Range(0, 23).Select(y => y >= 20 ? new string('1', 40) : left ? "1" + new string('0', 39) : new string('0', 39) + "1"));
        Play.Load("<Map><levels><level name=\"a\" x=\"0\" y=\"0\" width=\"320\" height=\"184\"><entities>" + Play.Spawn + "</entities><fgdecals>"
            + Dec("star", 100, 60) + Dec("moon", 150, 60) + Dec("sun", 200, 60) + $"</fgdecals><solids>\n{rows(true)}\n</solids></level>"
            + "<level name=\"b\" x=\"320\" y=\"0\" width=\"320\" height=\"184\"><entities/><fgdecals>" + Dec("sun", 50, 60)
            + $"</fgdecals><solids>\n{rows(false)}\n</solids></level></levels><Style/></Map>");
        Play.Run(280, "R");
        Assert.Equal("b", Play.Level.Session.Level);
        // moon is not global, so it stays behind in a.
        Assert.Null(D("moon"));
        Assert.Equal(1, Count("star"));
        // b has its own sun at x 50, but only the one carried from a at x 200 remains, because the
        // name keeps one.
        Assert.Equal(new Vector2(200, 60), Assert.Single(Play.Level.Entities.OfType<Decal>(), d => d.Name == "decals/b/sun").Position);
        Play.Run(200, "L");
        Assert.Equal("a", Play.Level.Session.Level);
        Assert.NotNull(D("moon"));
        // Back in a, the carried star and sun are not doubled by the copies that a loads again.
        Assert.Equal(1, Count("star"));
        Assert.Equal(1, Count("sun"));
    }

    // J28: singleFrame steps a frame on each turn-on; otherwise animates only while the flag is on.
    [Fact]
    public void AnimateOnFlag() {
        string anim = "<animation frames=\"0-3\"/>";
        // All three use frames 0 to 3. pre's flag p is set before the first frame.
        Map(Reg("step", anim + "<torsanix.animateOnFlag singleFrame=\"true\" flag=\"f\"/>") + Reg("run", anim + "<torsanix.animateOnFlag flag=\"f\"/>")
            + Reg("pre", anim + "<torsanix.animateOnFlag singleFrame=\"true\" flag=\"p\"/>"), Dec("step", 100, 60) + Dec("run", 150, 60) + Dec("pre", 200, 60));
        Set("p");
        Play.Run(10);
        Assert.Equal(0, D("step").frame);
        Assert.Equal(0, D("run").frame);
        // Setting p before the first update does not count as a turn-on, so pre has not stepped.
        Assert.Equal(0, D("pre").frame);
        Set("f");
        Play.Run(10);
        Assert.Equal(1, D("step").frame);
        // After 10 frames, run has advanced 1.8 frames, while step has moved exactly one.
        Assert.Equal(1.8, D("run").frame, 0.01);
        Set("f", false);
        Play.Run(10);
        Set("f");
        Play.Run(1);
        // After f has been off for 10 frames, turning it on again steps step to 2, and one frame
        // later run reads 2.
        Assert.Equal(2, D("step").frame);
        Assert.Equal(2, D("run").frame, 0.01);
    }

    // J29: follows the mouse (pixels / 6, plus camera and offset); flag gates it.
    [Fact]
    public void MouseAttach() {
        Map(Reg("cur", "<torsanix.mouseAttach offsetX=\"2\" offsetY=\"-3\"/>") + Reg("fl", "<torsanix.mouseAttach flag=\"f\"/>"), Dec("cur", 10, 10) + Dec("fl", 10, 10));
        MInput.Mouse.Position = new Vector2(600, 300);
        Play.Run(1);
        var cam = Play.Level.Camera.Position;
        // 600 / 6 = 100 and 300 / 6 = 50; the offset (2, -3) gives (102, 47), to which the camera
        // position is added.
        Assert.Equal(new Vector2(102, 47) + cam, D("cur").Position);
        Assert.Equal(new Vector2(10, 10), D("fl").Position);
        MInput.Mouse.Position = new Vector2(1200, 960);
        Set("f");
        Play.Run(1);
        // 1200 / 6 = 200 and 960 / 6 = 160, with no offset.
        Assert.Equal(new Vector2(200, 160) + cam, D("fl").Position);
    }

    // J30: adds a second decal relative to the first (offset scaled and turned, rotation, scale, depth, colour), or absolute.
    [Fact]
    public void AddDecal() {
        // leaf's values combine with base's own; abs takes each value as given.
        Map(Reg("base", "<torsanix.addDecal texture=\"b/leaf\" offsetX=\"10\" rotation=\"10\" scaleX=\"2\" depth=\"-3\"/>"
            + "<torsanix.addDecal texture=\"b/abs\" absoluteOffset=\"true\" absoluteRotation=\"true\" absoluteScale=\"true\" absoluteDepth=\"true\" offsetX=\"5\" offsetY=\"6\" rotation=\"45\" depth=\"-3\" color=\"00ff00\"/>"),
            Dec("base", 100, 60, "scaleX=\"-1\" rotation=\"90\" color=\"ff0000\" depth=\"5\""));
        var leaf = D("leaf");
        Assert.Equal(100, leaf.X, 0.01);
        Assert.Equal(40, leaf.Y, 0.01);
        // base has rotation 90, scale (-1, 1) and depth 5. leaf ends 20 px above it with rotation
        // 90 + 10, scale (2, 1) * (-1, 1), depth 5 - 3 = 2 and base's red colour.
        Assert.Equal(Calc.ToRad(100), leaf.Rotation, 0.001);
        Assert.Equal(new Vector2(-2, 1), leaf.scale);
        Assert.Equal(2, leaf.Depth);
        Assert.Equal(Color.Red, leaf.Color);
        var abs = D("abs");
        // abs is base's position plus (5, 6), with rotation 45, scale one, depth -3 and its own
        // green.
        Assert.Equal(new Vector2(105, 66), abs.Position);
        Assert.Equal(Calc.ToRad(45), abs.Rotation, 0.001);
        Assert.Equal(Vector2.One, abs.scale);
        Assert.Equal(-3, abs.Depth);
        Assert.Equal(new Color(0, 255, 0), abs.Color);
    }

    // J31: frames advance with the decal's motion (x multiplier, or distance / 8 times its multiplier), wrapping over the frames.
    [Fact]
    public void AnimateOnMotion() {
        string pre = "<animation frames=\"0-7\"/><torsanix.playerAttach/>";
        // Both decals follow the player through playerAttach. wheel counts frames from X motion,
        // and ball counts from the distance moved, with 2 / 8 giving d / 4.
        Map(Reg("wheel", pre + "<torsanix.animateOnMotion multiplierX=\"1\" multiplierY=\"0\"/>") + Reg("ball", pre + "<torsanix.animateOnMotion multiplierX=\"0\" multiplierY=\"0\" distanceMultiplier=\"2\"/>"),
            Dec("wheel", 100, 60) + Dec("ball", 100, 60));
        Play.Run(1);
        Assert.Equal(0.5f, D("wheel").frame);
        // Waits up to 100 frames for playerAttach to move wheel off x 100.
        for (int n = 0; D("wheel").X == 100 && n < 100; n++) Play.Run(1);
        var from = Play.Player.Position;
        float d = Vector2.Distance(from, new Vector2(100, 60));
        // The double modulo keeps the frame in 0 to 8 when the travel is negative. With the player
        // at x 24: 0.5 - 76 = -75.5, % 8 gives -3.5, and + 8 gives 4.5.
        Assert.Equal(((0.5f + from.X - 100) % 8 + 8) % 8, D("wheel").frame, 0.01);
        Assert.Equal((0.5f + d / 4) % 8, D("ball").frame, 0.01);
        Play.Run(10, "R");
        from = Play.Player.Position;
        float f = D("wheel").frame;
        Play.Run(10, "L");
        // Moving left adds negative X travel, which the same wrap folds back into 0 to 8.
        Assert.Equal(((f + Play.Player.X - from.X) % 8 + 8) % 8, D("wheel").frame, 0.01);
    }
}
