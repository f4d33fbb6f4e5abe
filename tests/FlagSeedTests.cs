/*
 * Runs the player through the three seeds of a FlagSeedMain, then steps frame counts matched to
 * the merge cutscene. The checks cover the chain of following seeds, the wait for landing, the
 * merge sound, flag f and the removal of seeds and main. The cutscene is found by its type name.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.TorsaNix.Entities.Utils;
using Microsoft.Xna.Framework;
using Xunit;

public class FlagSeedTests {
    /// <summary>
    /// The last node is higher than the others, so the run loops jump once the player is past x
    /// 120.
    /// </summary>
    const string Main = "<entity name=\"TorsaNix/FlagSeedMain\" id=\"2\" x=\"200\" y=\"120\" collectFlag=\"f\"><node x=\"60\" y=\"152\"/><node x=\"100\" y=\"152\"/><node x=\"140\" y=\"136\"/></entity>";
    static bool Cutscene => Play.Level.Entities.Any(e => e.GetType().Name == "FlagSeedCutscene");

    // J12: the seeds follow the player; once all are held and the player lands, the cutscene merges them and sets the flag.
    [Fact]
    public void CollectAllSetsFlag() {
        Play.Map(Play.Spawn + Main);
        var seeds = Play.Get<FlagSeedMain>().Seeds;
        // The loop is capped so that a missed seed fails the asserts below instead of hanging.
        int f = 0;
        while (!seeds[2].collected && f++ < 200) Play.Run(1, Play.Player.X > 120 ? "RJ" : "R");
        Assert.All(seeds, s => Assert.True(s.collected));
        Assert.InRange(Vector2.Distance(seeds[0].Position, Play.Player.Center), 0, 24);
        Assert.InRange(Vector2.Distance(seeds[1].Position, seeds[0].Position), 0, 24);
        // The last seed is picked up in the air, so the cutscene must wait for landing.
        Assert.False(Play.Player.OnGround());
        f = 0;
        while (!Cutscene && f++ < 60) Play.Run(1);
        Assert.InRange(f, 5, 59);
        Assert.True(Play.Player.OnGround());
        Play.Run(240);
        Assert.DoesNotContain("seed_complete_berry", Play.Out);
        // Partway through, each seed sits 16 px from the main's position.
        Assert.All(seeds, s => Assert.Equal(16, Vector2.Distance(s.Position, new Vector2(200, 120)), 0.01));
        Play.Run(38);
        Assert.Contains("[audio] event:/game/general/seed_complete_berry", Play.Out);
        // The sound plays two frames before the flag is set and the seeds and main leave the
        // scene.
        Assert.False(Play.Flag("f"));
        Assert.All(seeds, s => Assert.Equal(new Vector2(200, 120), s.Position));
        Play.Run(2);
        Assert.True(Play.Flag("f"));
        Assert.All(seeds, s => Assert.Null(s.Scene));
        Assert.Null(Play.Get<FlagSeedMain>());
        Assert.True(Cutscene);
        Play.Run(31);
        Assert.False(Cutscene);
        // a main whose flag is set stays away after the respawn
        Play.Player.Die(Vector2.UnitX);
        // After the respawn, a set flag keeps both the main and its seeds from coming back.
        Play.Run(100);
        Assert.Null(Play.Get<FlagSeedMain>());
        Assert.Null(Play.Get<FlagSeed>());
    }

    // J12: dying before all are held sends the held seeds home; seeds the cutscene took over stay.
    [Fact]
    public void DeathResetsSeeds() {
        Play.Map(Play.Spawn + Main);
        var seeds = Play.Get<FlagSeedMain>().Seeds;
        // Sixty frames of running reach only the seed at x 60.
        Play.Run(60, "R");
        Assert.True(seeds[0].collected);
        Assert.False(seeds[1].collected);
        Assert.NotEqual(new Vector2(60, 152), seeds[0].Position);
        Play.Player.Die(Vector2.UnitX);
        Assert.False(seeds[0].collected);
        // Death returns the held seed to its node in the same call.
        Assert.Equal(new Vector2(60, 152), seeds[0].Position);
        Play.Run(100);
        Assert.False(Play.Flag("f"));
        // The seeds are read again from the main that is present after the respawn.
        seeds = Play.Get<FlagSeedMain>().Seeds;
        int f = 0;
        while (!Cutscene && f++ < 300) Play.Run(1, Play.Player.X > 120 ? "RJ" : "R");
        Play.Run(30);
        var at = seeds[0].Position;
        Play.Player.Die(Vector2.UnitX);
        // Seeds the cutscene has taken are collected and finished, and a death leaves them where
        // they are.
        Assert.True(seeds[0].collected && seeds[0].finished);
        Assert.Equal(at, seeds[0].Position);
    }
}
