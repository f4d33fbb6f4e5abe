// J11 / J41 / J49 the portal dash; J7 the Boostar track; J8 the SelfBooster.
using System.Linq;
using System.Reflection;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class PortalBoosterTests {
    static int id = 10;
    static string E(string name, int x, int y, string more = "", string nodes = "") =>
        $"<entity name=\"TorsaNix/{name}\" id=\"{id++}\" x=\"{x}\" y=\"{y}\" {more}>{nodes}</entity>";
    static string Refill(int d = 32, string more = "", int x = 24, int y = 156) => E("PortalDashRefill", x, y, $"distance=\"{d}\" speed=\"60\" {more}");
    static Entity Of(string type) => Play.Level.Entities.FirstOrDefault(e => e.GetType().Name == type);
    static object F(object o, string f) => o.GetType().GetField(f, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    static Component Portal => Play.Player.Components.FirstOrDefault(c => c.GetType().Name == "PortalDashComponent");
    static Player P => Play.Player;
    static void Start(string map, string solids = null) { Play.Map(Play.Spawn + map, solids: solids); Play.Run(40); }
    static void EndDash() { for (int f = 0; f < 20 && P.StateMachine.State == Player.StDash; f++) Play.Run(1); }
    static void Near(Vector2 want, Vector2 got) => Assert.True(Vector2.Distance(want, got) < 0.5f, $"{want} != {got}");

    // J11: touching the refill gives a vortex; the dash comes out distance px further, goes on at speed, and uses the portal up.
    [Fact]
    public void RefillPortalDash() {
        Start("");
        Play.Run(1, "X");
        Play.Run(4);
        float plain = P.X;
        Start(Refill());
        var vortex = Of("Vortex");
        Assert.NotNull(Portal);
        Assert.False(Of("PortalDashRefill").Collidable);
        Play.Run(1, "X");
        Assert.True((bool)F(Portal, "dashing"));
        Play.Run(4);
        Assert.Equal(plain + 32, P.X);
        EndDash();
        Assert.Equal(new Vector2(60, 0), P.Speed);
        Assert.Null(Portal);
        Assert.True((bool)F(vortex, "disappear"));
        Play.Run(150);
        Assert.Null(vortex.Scene);
        Assert.True(Of("PortalDashRefill").Collidable);
        Assert.Contains("diamond_return", Play.Out);
    }

    // Rules: the way out follows the vortex's aim (a cardinal one keeps its straight aim under a diagonal dash);
    // preserveState comes out with the speed and state from before the dash.
    [Fact]
    public void PortalDirectionAndPreserve() {
        Start(Refill(32, "cardinal=\"true\""));
        Play.Run(1, "URX");
        Assert.Equal(new Vector2(59, 157), P.Position);
        EndDash();
        Assert.Equal(new Vector2(60, 0), P.Speed);
        Start(Refill());
        Play.Run(1, "URX");
        Assert.Equal(new Vector2(49, 135), P.Position);
        EndDash();
        Near(new Vector2(42.43f, -42.43f), P.Speed);
        Start(Refill(32, "preserveState=\"true\""));
        Play.Run(20, "R");
        float x = P.X;
        Play.Run(1, "RX");
        Assert.Equal(Player.StNormal, P.StateMachine.State);
        Assert.Equal(new Vector2(90, 0), P.Speed);
        Assert.Equal(x + 33, P.X);
        Assert.Null(Portal);
    }

    // Rules: a way out inside a wall is wiggled free; with no free spot near, the player stays and dashes plainly.
    [Fact]
    public void PortalIntoWall() {
        string wall = string.Join("\n", Enumerable.Range(0, 23).Select(y => y >= 20 ? new string('1', 40) : "1" + new string('0', 8) + "11" + new string('0', 28) + "1"));
        foreach (var (d, x) in new[] { (50, 68), (56, 28) }) {
            Start(Refill(d), wall);
            Play.Run(1, "X");
            Assert.Equal(x, P.X);
            Assert.False(P.CollideCheck<Solid>());
        }
    }

    // J41: the propagator takes its refill's place and hands out a new portal after each one used, while its flag is set.
    [Fact]
    public void PropagatorRefills() {
        Start(Refill(32, "preserveState=\"true\"", 200, 100) + E("PermanentPortalPropagator", 200, 100, "flag=\"p\"") + E("PermanentPortalPropagator", 260, 100));
        Assert.Null(Of("PortalDashRefill"));
        Assert.Single(Play.Level.Entities, e => e.GetType().Name == "PermanentPortalPropagator");
        Assert.Null(Portal);
        Play.Level.Session.SetFlag("p");
        Play.Run(1);
        var first = Portal;
        Assert.True((bool)F(first, "preserveState"));
        Play.Run(1, "X");
        Assert.Equal(56, P.X);
        Assert.Null(Portal);
        Play.Run(2);
        Assert.NotNull(Portal);
        Assert.NotSame(first, Portal);
    }

    // J49: entering the trigger takes the portal away; its vortex vanishes at once, or fades when not instant.
    [Fact]
    public void ResetTriggerEndsPortal() {
        foreach (bool instant in new[] { true, false }) {
            Play.Map(Play.Spawn + Refill(), $"<trigger name=\"TorsaNix/ResetPortalDashTrigger\" id=\"3\" x=\"60\" y=\"136\" width=\"16\" height=\"24\" instant=\"{instant}\"/>");
            Play.Run(40);
            var vortex = Of("Vortex");
            Play.Run(30, "R");
            Assert.Null(Portal);
            Assert.True((bool)F(vortex, "disappear"));
            Assert.Equal(instant, vortex.Scene == null);
            Play.Run(20);
            Assert.Null(vortex.Scene);
        }
    }

    static string Track(string more = "") => E("BoostarTrack", 0, 0, more, "<node x=\"60\" y=\"150\"/><node x=\"160\" y=\"60\"/><node x=\"260\" y=\"60\"/>");
    static void Enter(Booster b) { P.Position = b.Position + new Vector2(0, 6); Play.Run(2); }
    static void Ride(Booster b, string aim = "") { Enter(b); Play.Run(1, aim + "X"); Play.Run(20, aim); }

    // J7: the track's boosters take turns in node order: riding one out brings the next, and the turn wraps to the first.
    [Fact]
    public void TrackTakesTurns() {
        Start(Track());
        var b = Play.Level.Entities.OfType<Booster>().ToArray();
        var track = Of("BoostarTrack");
        Assert.Equal(new Vector2(160, 60), b[1].Position);
        Assert.True(b[0].respawnTimer <= 0 && b[1].respawnTimer > 0 && b[2].respawnTimer > 0);
        for (int i = 0; i < 3; i++) {
            Ride(b[i]);
            Assert.Equal((i + 1) % 3, (int)F(track, "currentBoostar"));
            Assert.True(b[i].respawnTimer > 0);
            Assert.True(b[(i + 1) % 3].respawnTimer <= 0);
        }
        Assert.Equal(3, Play.Out.Split("greenbooster_enter").Length - 1);
    }

    // Turn order: a booster out of turn refuses the player; a delayed track waits 1.15 s before the next appears.
    [Fact]
    public void OutOfTurnAndDelay() {
        Start(Track("delayed=\"true\""));
        var b = Play.Level.Entities.OfType<Booster>().ToArray();
        Enter(b[1]);
        Assert.Null(P.CurrentBooster);
        Ride(b[0]);
        Play.Run(40);
        Assert.True(b[1].respawnTimer > 0);
        Play.Run(10);
        Assert.True(b[1].respawnTimer <= 0);
    }

    // J8: once the player leaves, the bubble hops distance px along the last aim (hops add up) and waits respawnTime.
    [Fact]
    public void SelfBoosterHops() {
        Start(E("SelfBooster", 60, 150, "distance=\"40\" respawnTime=\"1\""));
        var sb = Play.Get<Booster>();
        Ride(sb, "UR");
        Play.Run(40);
        Near(new Vector2(88.28f, 121.72f), sb.Position);
        Assert.True(sb.respawnTimer > 0);
        Play.Run(10);
        Ride(sb, "R");
        Play.Run(60);
        Near(new Vector2(128.28f, 121.72f), sb.Position);
    }

    // J8 rules: cardinal turns the launch straight; a spring sends the bubble away from it; a seeker barrier pops it for good.
    [Fact]
    public void SelfBoosterCardinalSpringBarrier() {
        Start(E("SelfBooster", 60, 150, "distance=\"40\" respawnTime=\"1\" cardinal=\"true\"") + "<spring id=\"3\" x=\"100\" y=\"160\"/><seekerBarrier id=\"4\" x=\"92\" y=\"100\" width=\"16\" height=\"16\"/>");
        var sb = Play.Get<Booster>();
        Enter(sb);
        Play.Run(1, "URX");
        Assert.Equal(new Vector2(240, 0), P.Speed);
        Assert.Equal(Vector2.UnitX, P.DashDir);
        Play.Run(60);
        Assert.InRange(sb.Y, 119, 130);
        Assert.False(sb.Collidable);
        Play.Run(150);
        Assert.Null(sb.Scene);
    }
}
