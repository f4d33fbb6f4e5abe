using System;
using System.Linq;
using Celeste;
using Celeste.Mod.TorsaNix.Entities.Controllers;
using Microsoft.Xna.Framework;
using Xunit;

public class ControllerJobsTests {
    private static int id = 100;
    private static string E(string name, string attrs) => $"<entity name=\"TorsaNix/{name}\" id=\"{++id}\" x=\"8\" y=\"8\" {attrs}/>";
    private static string Seq(string seq, string set, string more = "") => E("FlagOnFlagSequenceController", $"flagSequence=\"{seq}\" setFlag=\"{set}\" {more}");
    private static void Set(string flag, bool on = true) => Play.Level.Session.SetFlag(flag, on);
    // Kills the player, waits for the wipe and respawn, and returns what was printed meanwhile.
    private static string Die() {
        Play.Run(40);
        int n = Play.Out.Length;
        Play.Player.Die(Vector2.Zero);
        Play.Run(40);
        return Play.Out.Substring(n);
    }

    // J32: the camera centres on the room, shifted by the offset, from the first frame.
    [Fact]
    public void CameraAnchor() {
        Play.Map(Play.Spawn + E("CameraAnchorController", "offsetX=\"10\" offsetY=\"-20\""), w: 640, h: 368);
        Assert.Equal(new Vector2(170, 74), Play.Level.Camera.Position);
        Play.Run(60, "R");
        Assert.Equal(new Vector2(170, 74), Play.Level.Camera.Position);
    }

    // J33: the controller adds easing toward the camera target: none in state 18, faster in state 20.
    [Fact]
    public void CameraCorrection() {
        float Step(bool controller, int state) {
            Play.Map("<player x=\"320\" y=\"160\"/>" + (controller ? E("CameraCorrectionController", "") : ""), w: 960);
            Play.Run(40);
            Play.Player.StateMachine.ForceState(state);
            Play.Level.Camera.Position = Vector2.Zero;
            Play.Run(1);
            return Play.Level.Camera.X;
        }
        Assert.Equal(0.99 * (1 - Math.Pow(0.01, 1 / 60.0)), Step(true, 0) - Step(false, 0), 3);
        Assert.Equal(0.99 * (1 - Math.Pow(0.01 / 8, 1 / 60.0)), Step(true, 20) - Step(false, 20), 3);
        Assert.Equal(0, Step(true, 18) - Step(false, 18), 3);
    }

    // J34: a death plays the controller's wipe while its flag holds (always without one), orig_wipe
    // otherwise and once the controller left; the scene's end restores it.
    [Fact]
    public void ChangeWipe() {
        Play.Map(Play.Spawn + E("ChangeWipeController", "wipe=\"Celeste.CurtainWipe\" orig_wipe=\"Celeste.AngledWipe\" flag=\"w\""));
        Assert.Contains("[wipe] Celeste.AngledWipe", Die());
        Set("w");
        Assert.Contains("[wipe] Celeste.CurtainWipe", Die());
        Set("w", false);
        Assert.Contains("[wipe] Celeste.AngledWipe", Die());
        Set("w");
        Play.Run(1);
        Play.Get<ChangeWipeController>().RemoveSelf();
        Assert.Contains("[wipe] Celeste.AngledWipe", Die());
        Play.Map(Play.Spawn + E("ChangeWipeController", "wipe=\"Celeste.CurtainWipe\""));
        Assert.Contains("[wipe] Celeste.CurtainWipe", Die());
        Play.Level.End();
        Assert.Null(Play.Level.Session.MapData.Data.Wipe);
    }

    // J36: a dash sets the flag of its direction; Temporary clears the other seven.
    [Fact]
    public void DashDirectionFlag() {
        var dirs = new[] { "U", "UR", "R", "DR", "D", "DL", "L", "UL" };
        Play.Map("<player x=\"160\" y=\"160\"/>" + E("DashDirectionFlagController", "persistence=\"Temporary\" " + string.Concat(dirs.Select(d => $"flag{d}=\"f{d}\" "))));
        Play.Run(40);
        foreach (var d in dirs) {
            Play.Run(1, d + "X");
            Play.Run(60);
            Assert.Equal(new[] { "f" + d }, Play.Level.Session.Flags);
        }
    }

    // J36: on death Semipermanent clears the flags that were not set when it loaded; Permanent and
    // Temporary keep theirs.
    [Fact]
    public void DashFlagPersistence() {
        Play.Map(Play.Spawn + E("DashDirectionFlagController", "persistence=\"Semipermanent\" flagR=\"sR\" flagU=\"sU\"") +
            E("DashDirectionFlagController", "flagR=\"pR\"") + E("DashDirectionFlagController", "persistence=\"Temporary\" flagR=\"tR\""));
        Set("sU");
        Play.Level.Reload();
        Play.Run(40);
        Play.Run(1, "RX");
        Play.Run(20);
        Assert.Equal(new[] { "pR", "sR", "sU", "tR" }, Play.Level.Session.Flags.Order());
        Die();
        Assert.Equal(new[] { "pR", "sU", "tR" }, Play.Level.Session.Flags.Order());
    }

    // J37: setFlag turns on once the flags turn on in order, a step a frame; resetFlags clears them
    // all when the room loads.
    [Fact]
    public void FlagOnFlagSequence() {
        Play.Map(Play.Spawn + Seq("a,b,c", "done", "resetFlags=\"true\""));
        foreach (var f in new[] { "a", "b", "c" }) {
            Assert.False(Play.Flag("done"));
            Set(f);
            Play.Run(1);
        }
        Assert.True(Play.Flag("done"));
        Play.Level.Reload();
        Assert.Empty(Play.Level.Session.Flags);
    }

    // J37: a later flag on early resets the count; without allowDisable an earlier flag turning off
    // resets it too, with allowDisable it does not.
    [Fact]
    public void FlagSequenceResets() {
        Play.Map(Play.Spawn + Seq("a,b,c", "d1") + Seq("x,y,z", "d2", "allowDisable=\"true\""));
        Set("a"); Set("b"); Set("x");
        Play.Run(3);
        Set("c"); Set("y");
        Play.Run(3);
        Assert.False(Play.Flag("d1"));
        Set("b", false); Set("c", false); Set("x", false);
        Play.Run(1);
        Set("b"); Set("z");
        Play.Run(1);
        Assert.True(Play.Flag("d2"));
        Set("a", false);
        Play.Run(1);
        Set("a"); Set("c");
        Play.Run(3);
        Assert.False(Play.Flag("d1"));
    }

    // J38: all touch switches on set the flag; without unset the controller then leaves and the flag
    // stays, with unset the flag is cleared when the controller leaves.
    [Fact]
    public void FlagOnTouchSwitch() {
        Play.Map(Play.Spawn + "<touchSwitch id=\"2\" x=\"64\" y=\"152\"/><touchSwitch id=\"3\" x=\"104\" y=\"152\"/>" +
            E("FlagOnTouchSwitchController", "flag=\"once\"") + E("FlagOnTouchSwitchController", "flag=\"room\" unset=\"true\""));
        Play.Run(40);
        Play.Run(30, "R");
        Assert.False(Play.Flag("once") || Play.Flag("room"));
        Play.Run(30, "R");
        Assert.True(Play.Flag("once") && Play.Flag("room"));
        Assert.Single(Play.Level.Entities, e => e.GetType().Name == "FlagOnTouchSwitchController");
        Die();
        Assert.True(Play.Flag("once"));
        Assert.False(Play.Flag("room"));
    }

    // J40: the type takes the colours (while the flag holds), a booster emits them, and the last
    // controller to leave, or the scene's end, restores the first one's originals.
    [Fact]
    public void ParticleColor() {
        var t = Booster.P_Appear;
        var orig = (t.Color, t.Color2);
        string map = "<player x=\"64\" y=\"160\"/><booster id=\"2\" x=\"64\" y=\"150\"/>" +
            E("ParticleColorController", "particleType=\"Booster.P_Appear\" color=\"ff0000ff\" color2=\"0000ffff\"") +
            E("ParticleColorController", "particleType=\"Booster.P_Appear\" color=\"00ff00ff\" flag=\"f\"");
        Play.Map(map);
        Play.Run(100);
        Assert.Same(t, Play.Level.ParticlesBG.LastType);
        Assert.Equal((Color.Red, Color.Blue), (Play.Level.ParticlesBG.LastColor, t.Color2));
        Set("f");
        Play.Run(1);
        Assert.Equal(Color.Lime, t.Color);
        Set("f", false);
        Play.Run(1);
        Assert.Equal(Color.Red, t.Color);
        var controllers = Play.Level.Entities.OfType<ParticleColorController>().ToList();
        controllers[0].RemoveSelf();
        Play.Run(1);
        Assert.Equal(Color.Red, t.Color);
        controllers[1].RemoveSelf();
        Play.Run(1);
        Assert.Equal(orig, (t.Color, t.Color2));
        Play.Map(map);
        Play.Level.End();
        Assert.Equal(orig, (t.Color, t.Color2));
    }

    // J42: the flag follows whether the sprite's texture ends with spritePath (every frame when it has
    // no digits, always when it is empty, in the older copy too); the scene's end clears it.
    [Fact]
    public void PlayerSpriteFlag() {
        Play.Map(Play.Spawn + E("PlayerSpriteFlagController", "spritePath=\"idle\" flag=\"idle\"") + E("PlayerSpriteFlagController", "spritePath=\"walk03\" flag=\"w3\"") +
            E("PlayerSpriteFlagController", "flag=\"any\""));
        Play.Level.Add(new Celeste.Mod.TorsaNix.Entities.PlayerSpriteFlagController(Play.Level.Session.LevelData.Entities.Last(), Vector2.Zero));
        Play.Run(40);
        Assert.True(Play.Flag("idle") && Play.Flag("any"));
        var w3 = Enumerable.Range(0, 20).Select(_ => { Play.Run(1, "R"); return Play.Flag("w3"); }).ToList();
        Assert.False(Play.Flag("idle"));
        Assert.InRange(w3.Count(b => b), 4, 6);
        Play.Run(30);
        Assert.True(Play.Flag("idle"));
        Play.Level.End();
        Assert.False(Play.Flag("idle"));
    }
}
