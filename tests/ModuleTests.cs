using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Backdrops;
using Celeste.Mod.Entities;
using Celeste.Mod.TorsaNix.Module;
using Monocle;
using Xunit;

public class ModuleTests {
    // J1: Load subscribes every hook (On.Celeste chains, the player events, SlimeBlock's ILHook)
    // and registers the 18 handlers; Unload takes every hook off again.
    [Fact]
    public void LoadAndUnloadHooks() {
        _ = Play.Module;
        var lists = typeof(Celeste.Player).Assembly.GetTypes().Where(t => t.Namespace == "On.Celeste")
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Select(f => f.GetValue(null)).ToList();
        var ilHook = typeof(Celeste.Mod.TorsaNix.Entities.SlimeBlock).GetField("playerUpdateHook", BindingFlags.NonPublic | BindingFlags.Static);
        int[] Counts() => lists.Select(l => (int)l.GetType().GetProperty("Count").GetValue(l))
            .Append(Everest.Events.Player.DieCount).Append(Everest.Events.Player.SpawnCount).Append(ilHook.GetValue(null) == null ? 0 : 1).ToArray();
        var loaded = Counts();
        Assert.Equal(48, loaded.Sum());
        Assert.Equal(18, DecalRegistry.PropertyHandlers.Keys.Count(k => k.StartsWith("torsanix.")));
        Assert.NotNull(TorsaNixModule.GrabButton);
        Play.Module.Unload();
        try {
            Assert.All(Counts(), n => Assert.Equal(0, n));
        } finally {
            Play.Module.Load();
        }
        Assert.Equal(loaded, Counts());
    }

    // J1: the ease tables name every easer, and the swap table mirrors In and Out.
    [Fact]
    public void EaseTables() {
        Assert.Equal(28, TorsaNixModule.EaseTypes.Count);
        Assert.Same(Ease.CubeOut, TorsaNixModule.EaseSwap[TorsaNixModule.EaseTypes["CubeIn"]]);
        Assert.Same(Ease.SineInOut, TorsaNixModule.EaseSwap[Ease.SineInOut]);
    }

    // J2: every custom entity name and the backdrop come from map data and take part in frames;
    // an unknown name is said and skipped.
    [Fact]
    public void LoaderCreatesEveryName() {
        var types = typeof(TorsaNixModule).Assembly.GetTypes();
        var named = types.SelectMany(t => (t.GetCustomAttribute<CustomEntityAttribute>()?.IDs ?? new string[0]).Select(id => (id, t))).ToList();
        string entities = string.Concat(named.Select((n, i) => $"<entity name=\"{n.id}\" id=\"{i + 10}\" x=\"{40 + i * 6}\" y=\"64\" width=\"8\" height=\"8\" {Required(n.id)}><node x=\"{48 + i * 6}\" y=\"64\"/></entity>"));
        var backdrop = types.Single(t => t.GetCustomAttribute<CustomBackdropAttribute>() != null);
        string style = $"<Backgrounds><effect name=\"{backdrop.GetCustomAttribute<CustomBackdropAttribute>().IDs[0]}\"/></Backgrounds>";
        var level = Play.Map(Play.Spawn + entities + "<entity name=\"Nobody/Unknown\" id=\"9\" x=\"0\" y=\"0\"/>", style: style, w: 640);
        var present = level.Entities.Select(e => e.GetType()).ToHashSet();
        // Three remove themselves as soon as they are added: the crumble block leaves its pieces.
        var gone = new[] { "TorsaNix/SignalCrumbleBlock", "TorsaNix/TeleportLandingTrigger", "TorsaNix/PermanentPortalPropagator" };
        Assert.All(named.Where(n => !gone.Contains(n.id)), n => Assert.Contains(n.t, present));
        Assert.Contains(typeof(Celeste.Mod.TorsaNix.Entities.Utils.SingleCrumbleBlock), present);
        Assert.DoesNotContain("unknown entity TorsaNix", Play.Out);
        Assert.Contains(level.Background.Backdrops, b => b.GetType() == backdrop);
        Assert.Contains("unknown entity Nobody/Unknown", Play.Out);
        Play.Run(30, "R");
        Assert.NotNull(Play.Player);
    }

    // The attributes an entity can't be made without.
    private static string Required(string name) => name switch {
        "TorsaNix/ParticleColorController" => "particleType=\"Booster.P_Appear\"",
        _ => ""
    };
}
