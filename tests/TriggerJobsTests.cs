/*
 * Each fact builds a map from XML strings, runs the game frame by frame through Play, then checks
 * the player, the entity list, the module's session state and the log lines in Play.Out. T, Room
 * and Load build trigger elements, whole rooms with a floor, and multi-room maps. At moves the
 * player by setting its position rather than by input, so trigger enter and leave happen at exact
 * x values. The session dictionaries of TorsaNixModule are read directly, so counts and
 * replacements are checked as stored, not only through their effects.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.TorsaNix.Module;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class TriggerJobsTests {
    /// <summary>
    /// The trigger's top is at y=136 and it is 24 px tall, so a player standing at y=160 overlaps
    /// it whenever x lies inside it.
    /// </summary>
    static string T(string name, int x, string attrs, int w = 16, string inner = "") =>
        $"<trigger name=\"TorsaNix/{name}\" x=\"{x}\" y=\"136\" width=\"{w}\" height=\"24\" {attrs}>{inner}</trigger>";
    /// <summary>
    /// The map is 40 by 23 tiles of 8 px, which fills a 320 by 184 room; rows 20 onward are solid,
    /// so the floor top is at y=160.
    /// </summary>
    static readonly string Floor = string.Join("\n", Enumerable.Range(0, 23).Select(y => new string(y < 20 ? '0' : '1', 40)));
    /// <summary>
    /// x places rooms side by side; TeleportLanding puts room b at 320, directly right of room a.
    /// </summary>
    static string Room(string n, int x, string e, string t = "") =>
        $"<level name=\"{n}\" x=\"{x}\" y=\"0\" width=\"320\" height=\"184\"><entities>{e}</entities><triggers>{t}</triggers><solids>\n{Floor}\n</solids></level>";
    static void Load(string rooms, Player.IntroTypes intro = Player.IntroTypes.Respawn) => Play.Load($"<Map><levels>{rooms}</levels></Map>", intro);
    /// <summary>
    /// Two frames run after the move so that trigger enter and leave have happened before the
    /// caller checks anything.
    /// </summary>
    static void At(float x) { Play.Player.Position = new Vector2(x, 160); Play.Run(2); }
    static bool Has(string type) => Play.Level.Entities.Any(e => e.GetType().Name == type);

    // J43: trails of the named type take the controller's colour through all three Add overloads.
    [Fact]
    public void TrailColor() {
        // The colour 00ff00 appears in the log as 00FF00FF, with the alpha byte added.
        Play.Map(Play.Spawn + "<entity name=\"TorsaNix/TrailColorController\" x=\"0\" y=\"0\" entityType=\"Celeste.Player\" color=\"00ff00\"/><refill x=\"100\" y=\"100\"/>");
        Play.Run(40);
        Play.Run(20, "RX");
        Assert.Contains("[trail] Celeste.Player 00FF00FF", Play.Out);
        Assert.DoesNotContain("AC3232", Play.Out);
        Assert.DoesNotContain("44B7FF", Play.Out);
        // Direct calls to TrailManager cover the other overloads: both calls with the Player stay
        // green despite Color.Red, while the Refill is not the named type, so its red passes
        // through.
        TrailManager.Add(Play.Player, Color.Red, 1f, false, false);
        Assert.Equal("Celeste.Player 00FF00FF", TrailManager.Last);
        TrailManager.Add(Play.Player, Vector2.One, Color.Red);
        Assert.Equal("Celeste.Player 00FF00FF", TrailManager.Last);
        TrailManager.Add(Play.Get<Refill>(), Color.Red);
        Assert.Equal("Celeste.Refill FF0000FF", TrailManager.Last);
    }

    // J45: an onSpawn trigger applies at the respawn inside it and leaves; entering another sets the count.
    [Fact]
    public void ChangeDashCount() {
        // The first trigger spans x 8 to 40 around the spawn, so its dash count of 3 is already
        // set before any frame has run.
        Play.Map(Play.Spawn, T("ChangeDashCountTrigger", 8, "dashes=\"3\" onSpawn=\"true\"", 32) + T("ChangeDashCountTrigger", 100, "dashes=\"2\""));
        Assert.Equal(3, Play.Player.Dashes);
        Play.Run(2);
        // After two frames only the second trigger remains, because the onSpawn one removes
        // itself.
        Assert.Single(Play.Level.Entities, e => e.GetType().Name == "ChangeDashCountTrigger");
        Assert.Equal(3, Play.Player.Dashes);
        At(104);
        Assert.Equal(2, Play.Player.Dashes);
    }

    // Dash-count rules: the conditions; onSpawn outside the trigger or under another intro does nothing.
    [Fact]
    public void DashCountConditions() {
        // Each string closes the condition attribute and opens dashes, so T emits for example
        // condition="always" dashes="2".
        string[] c = { "always\" dashes=\"2", "increase\" dashes=\"3", "increase\" dashes=\"2", "decrease\" dashes=\"4", "decrease\" dashes=\"2", "other\" dashes=\"5" };
        Play.Map(Play.Spawn, string.Concat(c.Select((a, i) => T("ChangeDashCountTrigger", 60 + i * 30, $"condition=\"{a}\""))));
        // Starting from 1 dash: always gives 2, increase to 3 gives 3, increase to 2 keeps 3,
        // decrease to 4 keeps 3, decrease to 2 gives 2, and other leaves 2.
        Assert.Equal(new[] { 2, 3, 3, 3, 2, 2 }, c.Select((_, i) => { At(64 + i * 30); return Play.Player.Dashes; }).ToArray());
        string spawn = T("ChangeDashCountTrigger", 8, "dashes=\"3\" onSpawn=\"true\"", 32);
        // This onSpawn trigger at x=200 does not contain the spawn; it still removes itself but
        // leaves the count at 1.
        Play.Map(Play.Spawn, T("ChangeDashCountTrigger", 200, "dashes=\"3\" onSpawn=\"true\""));
        Play.Run(1);
        Assert.False(Has("ChangeDashCountTrigger"));
        Assert.Equal(1, Play.Player.Dashes);
        // A walk-in intro inside the trigger also removes it without applying the count.
        Load(Room("a", 0, Play.Spawn, spawn), Player.IntroTypes.WalkInRight);
        Assert.False(Has("ChangeDashCountTrigger"));
        Assert.Equal(1, Play.Player.Dashes);
    }

    // J46: the flag holds while the player is in any zone of that flag and clears after the last.
    [Fact]
    public void ConnectedFlagZone() {
        Play.Map(Play.Spawn, T("ConnectedFlagZoneTrigger", 60, "flag=\"z\"", 40) + T("ConnectedFlagZoneTrigger", 90, "flag=\"z\"", 40) +
            T("ConnectedFlagZoneTrigger", 180, "flag=\"z\"", 20));
        // The zones span 60 to 100, 90 to 130 and 180 to 200, giving 1, 2, 1, 0, 1 and 0 zones at
        // the listed x. Select is lazy, so ToArray below runs the moves in order.
        var steps = new[] { 80, 95, 120, 150, 190, 250 }.Select(x => { At(x); return (Play.Flag("z"), TorsaNixModule.Session.ZoneFlagCounts["z"]); });
        Assert.Equal(new[] { (true, 1), (true, 2), (true, 1), (false, 0), (true, 1), (false, 0) }, steps.ToArray());
    }

    // Zone count rule: a death inside zones leaves no count behind; each flag counts apart.
    [Fact]
    public void ZoneCountResetsOnRoomLoad() {
        // Zone y covers only 90 to 106, inside the overlap of the two z zones, so the two flags
        // can be checked separately.
        Play.Map(Play.Spawn, T("ConnectedFlagZoneTrigger", 60, "flag=\"z\"", 40) + T("ConnectedFlagZoneTrigger", 90, "flag=\"z\"", 40) +
            T("ConnectedFlagZoneTrigger", 90, "flag=\"y\""));
        At(95);
        Assert.Equal((2, 1), (TorsaNixModule.Session.ZoneFlagCounts["z"], TorsaNixModule.Session.ZoneFlagCounts["y"]));
        At(120);
        Assert.False(Play.Flag("y"));
        Assert.True(Play.Flag("z"));
        Play.Player.Die(Vector2.Zero);
        Play.Run(40);
        Assert.Contains("[respawn]", Play.Out);
        // Death and respawn reset the z count to 0 instead of keeping the 1 held at x=120;
        // counting then starts again from zero.
        Assert.Equal(0, TorsaNixModule.Session.ZoneFlagCounts["z"]);
        Assert.False(Play.Flag("z"));
        At(80);
        Assert.Equal(1, TorsaNixModule.Session.ZoneFlagCounts["z"]);
        At(40);
        Assert.False(Play.Flag("z"));
    }

    // J47: entering removes the className match nearest the node (once), or every match.
    [Fact]
    public void EntityRemove() {
        // The node at x=245 is nearest the refill at 250, so only that one goes. The booster
        // trigger has no onlyOnce, so it removes both boosters and stays in place.
        Play.Map(Play.Spawn + "<refill x=\"150\" y=\"100\"/><refill x=\"200\" y=\"100\"/><refill x=\"250\" y=\"100\"/><booster x=\"150\" y=\"60\"/><booster x=\"250\" y=\"60\"/>",
            T("EntityRemoveTrigger", 60, "className=\"Refill\" onlyOnce=\"true\"", inner: "<node x=\"245\" y=\"100\"/>") + T("EntityRemoveTrigger", 100, "className=\"Booster\""));
        At(64);
        Assert.Equal(new[] { 150f, 200f }, Play.Level.Entities.OfType<Refill>().Select(r => r.X));
        Assert.Single(Play.Level.Entities, e => e.GetType().Name == "EntityRemoveTrigger");
        Assert.NotNull(Play.Get<Booster>());
        At(104);
        Assert.Null(Play.Get<Booster>());
        Assert.Equal(2, Play.Level.Entities.OfType<Refill>().Count());
    }

    // J48: after entering, all five Audio.Play overloads play eventTo; a later trigger replaces it, an empty one clears it.
    [Fact]
    public void ReplaceAudio() {
        // The first trigger covers the spawn, so one frame is enough to enter it.
        Play.Map(Play.Spawn, T("ReplaceAudioTrigger", 8, "eventFrom=\"e:/a\" eventTo=\"e:/b\"", 32) + T("ReplaceAudioTrigger", 60, "eventFrom=\"e:/a\" eventTo=\"e:/c\"") +
            T("ReplaceAudioTrigger", 100, "eventFrom=\"e:/a\" eventTo=\"\""));
        Play.Run(1);
        Assert.Equal("e:/b", TorsaNixModule.Session.AudioEventReplacements["e:/a"]);
        Audio.Play("e:/a");
        Audio.Play("e:/a", "p", 1f);
        Audio.Play("e:/a", Vector2.One);
        Audio.Play("e:/a", Vector2.One, "p", 1f);
        Audio.Play("e:/a", Vector2.One, "p", 1f, "q", 2f);
        // Only whole lines equal to "[audio] e:/b" are counted, one for each overload.
        Assert.Equal(5, Play.Out.Split('\n').Count(l => l.Trim() == "[audio] e:/b"));
        At(64);
        Audio.Play("e:/a", Vector2.One);
        At(104);
        Audio.Play("e:/a");
        Assert.Empty(TorsaNixModule.Session.AudioEventReplacements);
        // The second trigger maps e:/a to e:/c; the third, with an empty eventTo, removes the
        // entry, so the original e:/a plays.
        Assert.EndsWith("[audio] e:/c\n[audio] e:/a\n", Play.Out.Replace("\r", ""));
    }

    // J50: arriving in it by a transition zeroes speed and dash state and snaps the camera; on respawn it only leaves.
    [Fact]
    public void TeleportLanding() {
        string trig = T("TeleportLandingTrigger", 0, "", 64);
        // Dashing right from x=290 leaves room a; the player enters room b at its left edge,
        // inside the trigger spanning x 0 to 64.
        Load(Room("a", 0, "<player x=\"290\" y=\"160\"/>") + Room("b", 320, "<player x=\"16\" y=\"160\"/>", trig));
        Play.Run(40);
        Play.Run(1, "RX");
        // The loop stops as soon as the session's level changes, after at most 20 frames.
        for (int i = 0; i < 20 && Play.Level.Session.Level == "a"; i++) Play.Run(1);
        var p = Play.Player;
        Assert.True(Play.Level.Transitioning);
        Assert.Equal((Vector2.Zero, Player.StNormal, 0f), (p.Speed, p.StateMachine.State, p.dashAttackTimer));
        Assert.Equal(p.CameraTarget, Play.Level.Camera.Position);
        Assert.False(Has("TeleportLandingTrigger"));
        Load(Room("b", 0, Play.Spawn, trig));
        Assert.False(Has("TeleportLandingTrigger"));
        Assert.Equal(Player.StIntroRespawn, Play.Player.StateMachine.State);
    }

    // J51: the backdrop from the map style builds six vertices a ray at its place and size, dimmed near the player.
    [Fact]
    public void RhombusGodrays() {
        // {0} takes an optional flag. The second backdrop uses flag f, which is never set, so it
        // stays invisible with fade 0.
        string fx = "<effect name=\"TorsaNix/RhombusGodrays\" width_multiplier=\"1\" height_multiplier=\"2\" min_size=\"4\" max_size=\"8\" ray_color=\"ffffff\" alpha=\"0.5\" ray_count=\"2\" {0}/>";
        Play.Map(Play.Spawn, style: "<Backgrounds>" + string.Format(fx, "") + string.Format(fx, "flag=\"f\"") + "</Backgrounds>");
        Play.Run(60);
        var b = Play.Level.Background.Backdrops;
        object F(string f, int i = 0) => b[i].GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b[i]);
        Assert.InRange((float)F("fade"), 0.999f, 1f);
        Assert.Equal((0f, false), ((float)F("fade", 1), b[1].Visible));
        var rays = (Array)F("rays");
        for (int i = 0; i < 2; i++) {
            object r = rays.GetValue(i);
            // The rays get fixed values so the vertices are predictable. GetValue returns a boxed
            // copy when the element is a struct, so the next line writes it back.
            foreach (var (n, v) in new[] { ("X", 56f + i * 160), ("Y", 188f), ("Percent", 0.5f), ("Duration", 100f), ("Size", 4f) }) r.GetType().GetField(n).SetValue(r, v);
            rays.SetValue(r, i);
        }
        Play.Run(1);
        var vx = (VertexPositionColor[])F("vertices");
        // Two rays of six vertices each make 12.
        Assert.Equal(12, (int)F("vertexCount"));
        Assert.Equal((new Vector3(28, 156, 0), new Vector3(24, 164, 0)), (vx[0].Position, vx[2].Position));
        // The first ray, near the player, keeps about a quarter of the second ray's alpha; the
        // second, far away, stays near half of 255.
        Assert.InRange(vx[0].Color.A * 4 - vx[6].Color.A, -4, 4);
        Assert.InRange((int)vx[6].Color.A, 120, 127);
    }
}
