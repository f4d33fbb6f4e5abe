// Test helper: loads the mod once as the loader does, then plays small maps on the stand-in host.
using System;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.TorsaNix.Module;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play {
    public static readonly TorsaNixModule Module = new TorsaNixModule();
    private static readonly StringWriter output = new StringWriter();
    static Play() {
        Console.SetOut(output);
        Host.LoadModule(Module);
    }

    public const string Spawn = "<player x=\"24\" y=\"160\"/>";
    public static Level Level => Host.Level;
    public static Player Player => Host.Level.Tracker.GetEntity<Player>();
    public static T Get<T>() where T : Entity => Host.Level.Entities.OfType<T>().FirstOrDefault();
    public static bool Flag(string flag) => Host.Level.Session.GetFlag(flag);
    // What the stand-in printed since the map was loaded ([audio], [trail], [death] ...).
    public static string Out => output.ToString();

    // One room of w x h px, walls at both sides and a floor three tiles high (its top at h - 24),
    // unless solids are given. Entities and triggers are XML; the player spawns at Spawn.
    public static Level Map(string entities, string triggers = "", string more = "", int w = 320, int h = 184, string solids = null, string style = "") {
        solids ??= string.Join("\n", Enumerable.Range(0, h / 8).Select(y => y >= h / 8 - 3 ? new string('1', w / 8) : "1" + new string('0', w / 8 - 2) + "1"));
        return Load($"<Map><levels><level name=\"a\" x=\"0\" y=\"0\" width=\"{w}\" height=\"{h}\"><entities>{entities}</entities>" +
            $"<triggers>{triggers}</triggers>{more}<solids>\n{solids}\n</solids></level></levels><Style>{style}</Style></Map>");
    }

    public static Level Load(string mapXml, Player.IntroTypes intro = Player.IntroTypes.Respawn) {
        string path = Path.Combine(Path.GetTempPath(), $"torsanix-map-{Environment.ProcessId}.xml");
        File.WriteAllText(path, mapXml);
        output.GetStringBuilder().Clear();
        return Host.Load(path, intro);
    }

    // Replaces the decal registry with the given <decal> entries.
    public static void Registry(string decals) {
        string path = Path.Combine(Path.GetTempPath(), $"torsanix-decals-{Environment.ProcessId}.xml");
        File.WriteAllText(path, $"<decals>{decals}</decals>");
        DecalRegistry.Entries.Clear();
        DecalRegistry.LoadFile(path);
    }

    public static void Run(int frames, string keys = "") {
        for (int i = 0; i < frames; i++) Host.Step(keys);
    }
}
