// J10: the LonnShrine's cursor slides LonnBlocks (with their extensions) under the collision rules.
using System.Linq;
using Celeste;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.TorsaNix.Module;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class LonnShrineTests {
    /// <summary>
    /// The player starts 20 px left of the shrine at x 60 that every test talks to.
    /// </summary>
    const string Spawn = "<player x=\"40\" y=\"160\"/>";
    static string E(string name, int id, int x, int y, string more = "") =>
        $"<entity name=\"TorsaNix/{name}\" id=\"{id}\" x=\"{x}\" y=\"{y}\" {more}/>";
    static string Box(int w, int h, string more = "") => $"width=\"{w}\" height=\"{h}\" {more}";
    /// <summary>
    /// Looks up blocks by their map id, so a block can be found after it has moved.
    /// </summary>
    static LonnBlock Block(int id) => Play.Level.Entities.OfType<LonnBlock>().First(b => b.id.ID == id);
    /// <summary>
    /// Waits out the intro, presses T to talk, then gives the player time to walk to the shrine and
    /// take control.
    /// </summary>
    static void Talk() { Play.Run(40); Play.Run(1, "T"); Play.Run(70); }
    // One press of the keys, then time for the slide to end.
    static void Press(string keys) { Play.Run(1, keys); Play.Run(8); }

    // J10: talk, slide the nearest block, switch to the block with an extension, slide it, cancel.
    [Fact]
    public void TalkSlideSwitchCancel() {
        // Block 4's extension starts at its right edge, 216 = 200 + 16.
        Play.Map(Spawn + E("LonnShrine", 2, 60, 144, "flag=\"f\"") + E("LonnBlock", 3, 120, 80, Box(16, 16)) +
            E("LonnBlock", 4, 200, 80, Box(16, 16)) + E("LonnBlockExtension", 5, 216, 80, Box(8, 16, "blockId=\"4\"")));
        Talk();
        Assert.Equal(60, Play.Player.X);
        Assert.Equal(Player.StDummy, Play.Player.StateMachine.State);
        Assert.True(Play.Flag("f"));
        Assert.True(Play.Level.FormationBackdrop.Display);
        // G with R moves the nearest block, 3, from x 120 to 136.
        Play.Run(7, "GR");
        Play.Run(8);
        Assert.Equal(new Vector2(136, 80), Block(3).Position);
        Assert.Equal(Vector2.One, Play.Player.CameraAnchorLerp);
        // The camera is anchored so that the controlled block sits at the screen centre, (160, 90)
        // past the camera's corner.
        Assert.Equal(Block(3).Center - new Vector2(160, 90), Play.Player.CameraAnchor);
        Press("R");
        Play.Run(20);
        // R alone switches to block 4. G with R then slides it 8 px, the extension goes along, and
        // block 3 stays where it is.
        Press("GR");
        var ext = Play.Get<LonnBlockExtension>();
        Assert.Same(Block(4), ext.Base);
        Assert.Equal(new Vector2(208, 80), Block(4).Position);
        Assert.Equal(new Vector2(224, 80), ext.Position);
        Assert.Equal(new Vector2(136, 80), Block(3).Position);
        // C cancels, which restores the flag, backdrop, player state, state lock and camera
        // anchor.
        Press("C");
        Play.Run(60);
        Assert.False(Play.Flag("f"));
        Assert.False(Play.Level.FormationBackdrop.Display);
        Assert.Equal(Player.StNormal, Play.Player.StateMachine.State);
        Assert.False(Play.Player.StateMachine.Locked);
        Assert.Equal(Vector2.Zero, Play.Player.CameraAnchorLerp);
        Assert.Contains("[audio] event:/ui/main/whoosh_large_out", Play.Out);
    }

    // J10: a slide into tiles, out of the room, into a barrier, a jump-through, another solid or an
    // unrelated shrine is refused (the block's own extension goes along).
    [Fact]
    public void SlideRefusals() {
        // Block 3 sits in the room's top-left corner with its extension below it; each obstacle is
        // moved beside it in turn.
        Play.Map(Spawn + E("LonnShrine", 2, 60, 144) + E("LonnBlock", 3, 8, 0, Box(16, 16)) +
            E("LonnBlockExtension", 4, 8, 16, Box(8, 8, "blockId=\"3\"")) + E("LonnShrine", 5, 100, 60) +
            E("LonnBarrier", 6, 160, 40, Box(8, 8)) + "<jumpThru id=\"7\" x=\"160\" y=\"56\" width=\"8\"/>" +
            E("LonnBlock", 8, 280, 0, Box(8, 8)));
        var block = Block(3);
        Talk();
        Press("GL");
        Press("GU");
        // Moving left hits the wall tiles and moving up leaves the room, so the block stays at (8,
        // 0).
        Assert.Equal(new Vector2(8, 0), block.Position);
        Entity[] others = { Play.Get<LonnBarrier>(), Play.Get<JumpthruPlatform>(), Block(8), Play.Level.Entities.OfType<LonnShrine>().Single(s => s.X == 100) };
        foreach (var other in others) {
            var was = other.Position;
            // Obstacles go to x 24, just right of the block; the shrine gets an extra (16, 16),
            // which puts it at (40, 16).
            other.Position = new Vector2(24, 0) + (other is LonnShrine ? new Vector2(16, 16) : Vector2.Zero);
            Press("GR");
            Assert.Equal(new Vector2(8, 0), block.Position);
            // Each obstacle is put back so the next case tests only its own obstacle.
            other.Position = was;
        }
        Press("GR");
        Assert.Equal(new Vector2(16, 0), block.Position);
        // Once every obstacle is put back, the slide succeeds and the extension moves the same 8
        // px.
        Assert.Equal(new Vector2(16, 16), Play.Get<LonnBlockExtension>().Position);
    }

    // J10: a blocked diagonal falls back to the free axis; with both axes free, verticalPriority picks.
    [Fact]
    public void DiagonalFallback() {
        // Both barriers start at (0, 200), below the 184-high room, until a case moves them.
        Play.Map(Spawn + E("LonnShrine", 2, 60, 144) + E("LonnBlock", 3, 152, 64, Box(16, 16)) +
            E("LonnBarrier", 4, 0, 200, Box(8, 8)) + E("LonnBarrier", 5, 0, 200, Box(8, 8)));
        var block = Block(3);
        var bars = Play.Level.Entities.OfType<LonnBarrier>().ToArray();
        Talk();
        // Barriers (relative to the block: above-right corner, right, above), verticalPriority, the step.
        var cases = new (Vector2[] at, bool vp, Vector2 step)[] {
            (new[] { new Vector2(16, -8) }, false, new Vector2(8, 0)),
            (new[] { new Vector2(16, -8) }, true, new Vector2(0, -8)),
            (new[] { new Vector2(16, 0) }, false, new Vector2(0, -8)),
            (new[] { new Vector2(0, -8) }, true, new Vector2(8, 0)),
            (new[] { new Vector2(16, 0), new Vector2(0, -8) }, false, Vector2.Zero),
            (new Vector2[0], false, new Vector2(8, -8)),
        };
        // With only the corner blocked, verticalPriority picks right or up. With one side blocked,
        // the other axis is taken. With both blocked, the block stays. With neither blocked, it
        // moves (8, -8).
        foreach (var (at, vp, step) in cases) {
            // Puts barrier i at its case offset from the block, or back below the room when the
            // case has fewer barriers.
            for (int i = 0; i < 2; i++) bars[i].Position = i < at.Length ? block.Position + at[i] : new Vector2(0, 200);
            block.verticalPriority = vp;
            var was = block.Position;
            // The block is 16 wide, so the offsets at x +16 and y -8 are the column to its right
            // and the row above.
            Press("GUR");
            // Each case starts from wherever the previous case left the block.
            Assert.Equal(was + step, block.Position);
        }
    }

    // J10: dying during control ends it; a global block keeps its slid place when the room loads again.
    [Fact]
    public void DeathAndGlobalPosition() {
        // Block 3 is global and has an extension, shrine 5 sits 16 px above it, and block 6 is not
        // global.
        Play.Map(Spawn + E("LonnShrine", 2, 60, 144, "flag=\"f\"") + E("LonnBlock", 3, 120, 80, Box(16, 16, "global=\"true\"")) +
            E("LonnBlockExtension", 4, 136, 80, Box(8, 8, "blockId=\"3\"")) + E("LonnShrine", 5, 120, 64) +
            E("LonnBlock", 6, 200, 120, Box(16, 16)));
        Talk();
        Press("GD");
        // Block 3 slides down, then left, to (112, 88).
        Press("GL");
        // R alone switches to block 6, which then slides left to x 192.
        Play.Run(1, "R");
        Play.Run(20);
        Press("GL");
        Assert.Equal(new Vector2(192, 120), Block(6).Position);
        Play.Player.Die(Vector2.Zero);
        Play.Run(2);
        Assert.False(Play.Flag("f"));
        Assert.False(Play.Level.FormationBackdrop.Display);
        // The global block's slid position is kept in the session under its id.
        Assert.Equal(new Vector2(112, 88), TorsaNixModule.Session.LonnBlockPositions[Block(3).id]);
        Play.Run(90);
        Assert.Contains("[respawn]", Play.Out);
        Assert.Equal(new Vector2(112, 88), Block(3).Position);
        Assert.Equal(new Vector2(128, 88), Play.Get<LonnBlockExtension>().Position);
        // After the respawn, block 3 and its extension come back slid, shrine 5 has moved with the
        // block by (-8, 8), and block 6 is back at its map position.
        Assert.Equal(new Vector2(112, 72), Play.Level.Entities.OfType<LonnShrine>().Single(s => s.X != 60).Position);
        Assert.Equal(new Vector2(200, 120), Block(6).Position);
        Assert.Equal(Player.StNormal, Play.Player.StateMachine.State);
    }
}
