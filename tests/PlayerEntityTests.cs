using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Entities;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

// Another mod's spinner, which the spinner controller's death handler reaches by name.
[CustomEntity("OtherMod/TrackSpinnerMultinode")]
public class TrackSpinnerMultinode : Entity {
    public bool playerDead;
    public TrackSpinnerMultinode(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(8f, 8f, -4f, -4f);
        Add(new PlayerCollider(p => playerDead = p.Die(Vector2.Zero) != null));
    }
}

public class PlayerEntityTests {
    static string E(string name, string attrs = "") => $"<entity name=\"TorsaNix/{name}\" id=\"2\" {attrs}/>";
    static List<Entity> All(string type) => Play.Level.Entities.Where(e => e.GetType().Name == type).ToList();
    static Component Preserve => Play.Player.Components.FirstOrDefault(c => c.GetType().Name == "PreserveComponent");
    // The default room's solids with tiles (column, row) set to c.
    static string Solids(params (int x, int y, char c)[] tiles) {
        var rows = Enumerable.Range(0, 23).Select(y => (y >= 20 ? new string('1', 40) : "1" + new string('0', 38) + "1").ToCharArray()).ToArray();
        foreach (var (x, y, c) in tiles) rows[y][x] = c;
        return string.Join("\n", rows.Select(r => new string(r)));
    }
    static void Start(string entities, string solids = null) { Play.Map(Play.Spawn + entities, solids: solids); Play.Run(40); }

    // J3: dashing into a slime block backs the player out, holds them with a refill, a dash press releases them.
    [Fact]
    public void SlimeBlockHoldsAndReleases() {
        Start(E("SlimeBlock", "x=\"48\" y=\"136\" width=\"16\" height=\"24\""));
        Play.Run(1, "X");
        Play.Run(12);
        var p = Play.Player;
        Assert.Equal((Player.StDummy, Vector2.Zero, 1), (p.StateMachine.State, p.Speed, p.Dashes));
        Assert.False(p.CollideCheck(Play.Get<SlimeBlock>()));
        Assert.Contains("[audio] event:/char/badeline/dreamblock_enter", Play.Out);
        Play.Run(1, "UX");
        Play.Run(3, "U");
        Assert.Equal(Player.StDash, p.StateMachine.State);
        Assert.True(p.Speed.Y < 0 && p.DummyGravity && !p.ForceCameraUpdate);
    }

    // J3 rules: a twoDashes block gives two dashes; a duck or star-fly hitbox comes back when no block is hit.
    [Fact]
    public void SlimeBlockTwoDashesAndHitboxes() {
        Start(E("SlimeBlock", "x=\"48\" y=\"136\" width=\"16\" height=\"24\" twoDashes=\"true\""));
        Play.Run(30, "R");
        Assert.Equal((Player.StDummy, 2), (Play.Player.StateMachine.State, Play.Player.Dashes));
        Start(E("SlimeBlock", "x=\"200\" y=\"136\" width=\"16\" height=\"24\""));
        var p = Play.Player;
        Play.Run(5, "D");
        Assert.True(p.Ducking);
        p.StateMachine.State = Player.StStarFly;
        p.Collider = p.starFlyHitbox;
        Play.Run(2);
        Assert.Same(p.starFlyHitbox, p.Collider);
    }

    // J4: the player jumps up through a small jump-through and lands on it; its tile follows the solids beside it.
    [Fact]
    public void SmallJumpThruLandingAndTiles() {
        string jt(int x, string more = "") => E("SmallJumpThru", $"x=\"{x}\" y=\"136\" width=\"8\" {more}");
        Start(jt(24) + jt(40) + jt(96, "texture=\"moon\""), Solids((4, 17, '1')));
        Play.Run(30, "J");
        Play.Run(30);
        Assert.Equal(new Vector2(24, 136), Play.Player.Position);
        var tiles = Play.Level.Entities.OfType<SmallJumpThru>().Select(j => Assert.Single(j.Components.GetAll<Image>()).Texture)
            .Select(t => $"{t.AtlasPath} {t.ClipRect.X},{t.ClipRect.Y}");
        Assert.Equal(new[] { "objects/smallJumpthru/wood 8,0", "objects/smallJumpthru/wood 0,8", "objects/smallJumpthru/moon 0,0" }, tiles);
    }

    // J5: with a controller, Grab places a doll and yarn that copy the player's pose; Grab again teleports to it along threads.
    [Fact]
    public void ThreadDollPlaceAndTeleport() {
        Start(E("ThreadsUndoneController", "x=\"0\" y=\"0\""));
        Play.Run(1, "G");
        Play.Run(1);
        var doll = Assert.Single(All("ThreadDoll"));
        Assert.Single(All("Yarn"));
        Assert.Equal(new Vector2(24, 160), doll.Position);
        Play.Run(8, "L");
        Assert.Equal(("walk", Facings.Left), (doll.Get<PlayerSprite>().CurrentAnimationID, doll.Get<PlayerHair>().Facing));
        Play.Run(50, "R");
        Play.Run(10);
        float x = Play.Player.X;
        Play.Run(1, "G");
        Play.Run(1);
        Assert.Equal(new Vector2(24, 160), Play.Player.Position);
        Assert.Empty(All("ThreadDoll"));
        Assert.Equal((int)((x - 24) / 16), All("Thread").Count);
        Assert.Contains("whoosh_large_out", Play.Out);
    }

    // J5 rules: no controller, no doll; a teleport into solids wiggles free within 8 px, else the player dies.
    [Fact]
    public void ThreadDollWiggleOrDeath() {
        Start("");
        Play.Run(1, "G");
        Play.Run(10);
        Assert.Empty(All("ThreadDoll"));
        Start(E("ThreadDoll", "x=\"40\" y=\"155\"") + E("ThreadDoll", "x=\"200\" y=\"164\""));
        Play.Run(1, "G");
        Play.Run(1);
        Assert.Equal(new Vector2(40, 160), Play.Player.Position);
        Play.Run(1, "G");
        Assert.Contains("[death] (200,172)", Play.Out);
    }

    // J6: a whirlpool pulls the player in and snaps them to its centre, only while its toggle flag is
    // set; walking through its edge and back starts a fresh pull each time.
    [Fact]
    public void WhirlpoolPullsAndSnaps() {
        Start(E("Whirlpool", "x=\"100\" y=\"140\" radius=\"24\" toggleFlag=\"w\""));
        Play.Run(60, "R");
        Play.Run(20);
        Assert.Equal((160f, Vector2.Zero), (Play.Player.Y, Play.Player.Speed));
        Play.Level.Session.SetFlag("w");
        Play.Run(10);
        Assert.True(Play.Player.Speed.Y < 0);
        Play.Run(110);
        Assert.Equal((new Vector2(100, 147), Vector2.Zero), (Play.Player.Position, Play.Player.Speed));
        Start(E("Whirlpool", "x=\"100\" y=\"142\" radius=\"8\""));
        Play.Run(80, "R");
        Play.Run(90, "L");
        Assert.True(Play.Player.X < 60);
    }

    // J9: the signal crumble block leaves 8x8 pieces that shake, spread, fall and come back once free; oneUse ones go.
    [Fact]
    public void SignalCrumbleBlockCrumblesAndReturns() {
        string block(string more) => E("SignalCrumbleBlock", $"x=\"16\" y=\"160\" width=\"32\" height=\"8\" spreadDelay=\"0.3\" respawnDelay=\"1\" blockTexture=\"b\" outlineTexture=\"o\" {more}");
        string gap = Solids((2, 20, '0'), (3, 20, '0'), (4, 20, '0'), (5, 20, '0'));
        Play.Map(Play.Spawn + block(""), solids: gap);
        Assert.Empty(Play.Level.Entities.OfType<SignalCrumbleBlock>());
        Assert.Single(All("CrumbleSoundPlayer"));
        var pieces = Play.Level.Entities.OfType<SingleCrumbleBlock>().ToList();
        Assert.Equal(new[] { 16f, 24, 32, 40 }, pieces.Select(b => b.X));
        Play.Run(55);
        Assert.True(pieces.All(b => b.Collidable) && Play.Player.Y == 160);
        Play.Run(30);
        Assert.Equal(168, Play.Player.Y);
        Assert.Equal(new[] { false, false, false, true }, pieces.Select(b => b.Collidable));
        Play.Run(120);
        Assert.Equal(new[] { false, false, true, true }, pieces.Select(b => b.Collidable));
        foreach (var s in new[] { "platform_disintegrate", "button_depress", "platform_return" }) Assert.Contains(s, Play.Out);
        Play.Map(Play.Spawn + block("oneUse=\"true\""), solids: gap);
        Play.Run(150);
        Assert.Empty(Play.Level.Entities.OfType<SingleCrumbleBlock>());
    }

    // J35: with the controller a dash starts an indicator and 0.1 s after it ends the speed from before it comes back;
    // a chained dash keeps the first snapshot.
    [Fact]
    public void CrystalDashRestoresMomentum() {
        Start(E("CrystalDashController", "x=\"0\" y=\"0\""));
        Play.Run(30, "R");
        Play.Player.Dashes = 2;
        Play.Run(1, "RUX");
        Play.Run(4, "RU");
        Assert.Single(All("RhombusIndicator"));
        Play.Run(1, "UX");
        Play.Run(10, "U");
        Assert.NotNull(Preserve);
        for (int i = 0; i < 30 && Preserve != null; i++) Play.Run(1, "U");
        Assert.Null(Preserve);
        Assert.Equal(new Vector2(90, 0), Play.Player.Speed);
        Assert.False(Play.Player.AutoJump);
    }

    // J35 rule: a bounce (a spring's super bounce, or Bounce) drops the snapshot, so the bounce's speed stays.
    [Fact]
    public void CrystalDashCancelledByBounce() {
        Start(E("CrystalDashController", "x=\"0\" y=\"0\"") + "<spring x=\"64\" y=\"160\"/>");
        Play.Run(1, "X");
        Play.Run(10);
        Assert.Null(Preserve);
        Assert.Equal(-185, Play.Player.Speed.Y);
        Play.Run(60);
        Play.Run(1, "UX");
        Play.Run(2, "U");
        Assert.NotNull(Preserve);
        Play.Player.Bounce(Play.Player.Bottom);
        Play.Run(10);
        Assert.Null(Preserve);
        Assert.True(Play.Player.Speed.Y < -50);
    }

    // J39: with a fixer the climb hop checks 8 px ahead and 5 px up (down when inverted), the BlockChecker deciding;
    // without one the game's check runs.
    [Fact]
    public void LedgeBlockerFixerCheck() {
        string wall = Solids((7, 17, '1'), (7, 18, '1'), (7, 19, '1'));
        foreach (var (fixer, inverted, checker, blocked) in new[] { (true, false, true, true), (true, true, true, false), (true, false, false, false), (false, false, true, false) }) {
            Play.Map(Play.Spawn + "<trackSpinner x=\"66\" y=\"121\"><node x=\"66\" y=\"121\"/></trackSpinner>" + (fixer ? E("LedgeBlockerFixer") : ""), solids: wall);
            Play.Level.Session.SetFlag("GravityHelper_PlayerInverted", inverted);
            if (!checker) Play.Get<TrackSpinner>().Get<LedgeBlocker>().BlockChecker = p => false;
            Play.Run(40);
            Play.Run(30, "R");
            Play.Run(40, "RGU");
            Assert.Equal(blocked, Play.Player?.StateMachine.State == Player.StClimb && Play.Player.Y == 142);
        }
    }

    // J44: with the controller a spinner that kills the player keeps moving, and another mod's multinode spinner is reset.
    [Fact]
    public void UnstoppableSpinners() {
        string track = "<trackSpinner x=\"24\" y=\"150\"><node x=\"24\" y=\"100\"/></trackSpinner>";
        foreach (var (killer, controller) in new[] { (track, false), (track, true), ("<rotateSpinner x=\"24\" y=\"150\"><node x=\"40\" y=\"150\"/></rotateSpinner>", true),
                ("<entity name=\"OtherMod/TrackSpinnerMultinode\" x=\"24\" y=\"155\"/>", true) }) {
            Play.Map(Play.Spawn + killer + (controller ? E("UnstoppableSpinnerController") : ""));
            Play.Run(3);
            Assert.Contains("[death]", Play.Out);
            var moving = new[] { Play.Get<TrackSpinner>()?.Moving, Play.Get<RotateSpinner>()?.Moving, !Play.Get<TrackSpinnerMultinode>()?.playerDead };
            Assert.Equal(controller, moving.Single(m => m != null));
        }
    }
}
