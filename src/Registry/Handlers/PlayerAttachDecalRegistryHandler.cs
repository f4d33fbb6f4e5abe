/*
 * Registers the decal registry key torsanix.playerAttach. Parse reads the entry's XML attributes
 * into fields, and ApplyTo forwards them to MakePlayerAttach, so each decal gets the values from
 * the most recent Parse.
 */
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.Registry.DecalRegistryHandlers;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

internal class PlayerAttachDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.playerAttach";
    private float _offsetX;
    private float _offsetY;
    private float _multiplierX;
    private float _multiplierY;
    private bool _facing;
    private bool _hairOffset;
    private bool _copyScale;
    private bool _preSpawn;
    private string _flag;
    public override void Parse(System.Xml.XmlAttributeCollection xml)
    {
        _offsetX = Get<float>(xml, "offsetX");
        _offsetY = Get<float>(xml, "offsetY");
        // Both multipliers fall back to 1 when absent, and the flag falls back to an empty string.
        _multiplierX = Get<float>(xml, "multiplierX", 1);
        _multiplierY = Get<float>(xml, "multiplierY", 1);
        _flag = GetString(xml, "flag", "");
        _facing = GetBool(xml, "facing");
        _hairOffset = GetBool(xml, "hairOffset");
        _copyScale = GetBool(xml, "copyScale");
        _preSpawn = GetBool(xml, "preSpawn");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakePlayerAttach(_offsetX, _offsetY, _multiplierX, _multiplierY, _facing, _hairOffset, _copyScale, _preSpawn, _flag);
    }
}
