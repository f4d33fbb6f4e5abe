// The example host: loads the mod as the loader does, plays a map with scripted input on the
// stand-in game and prints the dump.
// dotnet run --project example -- MAP [INPUT] [--decals FILE] [--frames N] [--every N]
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.TorsaNix.Module;

string map = null, input = null, decals = null;
int frames = -1, every = 0;
for (int i = 0; i < args.Length; i++) {
    switch (args[i]) {
        case "--decals": decals = args[++i]; break;
        case "--frames": frames = int.Parse(args[++i]); break;
        case "--every": every = int.Parse(args[++i]); break;
        default: if (map == null) map = args[i]; else input = args[i]; break;
    }
}
if (map == null) {
    Console.Error.WriteLine("usage: Example MAP [INPUT] [--decals FILE] [--frames N] [--every N]");
    return 1;
}

Host.LoadModule(new TorsaNixModule());
if (decals != null) DecalRegistry.LoadFile(decals);
Host.Load(map);
int total = 0;
var keys = input == null ? null : Host.ReadInput(input, out total);
Host.Run(frames >= 0 ? frames : total, keys, every);
if (every <= 0 || Host.Frame % every != 0) Dump.Write(Console.Out);
Host.Unload();
return 0;
