/*
 * Registers torsanix.shake: Parse reads delay, width, height and flag, with width and height
 * defaulting to 1, and ApplyTo passes them to MakeShake.
 */
using Celeste.Mod.TorsaNix.ExtensionMethods;
using Celeste.Mod.Registry.DecalRegistryHandlers;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

internal class ShakeDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.shake";
    private string _flag;
    private float _delay;
    private float _width;
    private float _height;
    public override void Parse(System.Xml.XmlAttributeCollection xml)
    {
        _delay = Get<float>(xml, "delay");
        _width = Get<float>(xml, "width", 1);
        _height = Get<float>(xml, "height", 1);
        _flag = GetString(xml, "flag", "");
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeShake(_delay, _width, _height, _flag);
    }
}
