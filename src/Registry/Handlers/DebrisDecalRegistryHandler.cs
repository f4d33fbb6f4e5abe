/*
 * Configures debris spawning for decals. Parse reads the texture path, impact sound, source
 * switches, break flag and disable option. ApplyTo then resolves the texture before calling
 * MakeDebrisSpawner with the same remaining arguments.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class DebrisDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.debris";

    private string _path;
    private string _impactAudio;
    private string _breakFlag;
    private bool _fromPlayer;
    private bool _fromBadeline;
    private bool _onlyDebris;
    private bool _onDisable;

    public override void Parse(XmlAttributeCollection xml)
    {
        _path = GetString(xml, "path", "");
        _impactAudio = GetString(xml, "impactAudio", "event:/game/general/debris_dirt");
        _fromPlayer = GetBool(xml, "fromPlayer");
        _fromBadeline = GetBool(xml, "fromBadeline");
        _onlyDebris = GetBool(xml, "onlyDebris");
        _breakFlag = GetString(xml, "breakFlag", "");
        _onDisable = GetBool(xml, "onDisable");
    }

    public override void ApplyTo(Decal decal)
    {
        // An empty path uses the decal's own first texture as the debris image. Any other path is
        // looked up in the GFX.Game atlas, so it has to name a texture there.
        if (_path == "")
            decal.MakeDebrisSpawner(decal.textures[0], _impactAudio, _fromPlayer, _fromBadeline, _onlyDebris, _breakFlag, _onDisable);
        else
            decal.MakeDebrisSpawner(GFX.Game[_path], _impactAudio, _fromPlayer, _fromBadeline, _onlyDebris, _breakFlag, _onDisable);
    }
}
