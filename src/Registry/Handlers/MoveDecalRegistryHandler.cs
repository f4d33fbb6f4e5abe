/*
 * Reads a move amount, a locked switch, and a width and height from registry attributes and passes
 * them to MakeMove for each decal. The amount defaults to 0 and both sizes default to 1.
 */
using System.Xml;
using Celeste.Mod.Registry.DecalRegistryHandlers;
using Monocle;
using Celeste.Mod.TorsaNix.ExtensionMethods;

namespace Celeste.Mod.TorsaNix.Registry.Handlers;

class MoveDecalRegistryHandler : DecalRegistryHandler
{
    public override string Name => "torsanix.move";

    private float _amount;
    private float _width;
    private float _height;
    private bool _locked;

    public override void Parse(XmlAttributeCollection xml)
    {
        _amount = Get(xml, "amount", 0f);
        _locked = GetBool(xml, "locked");
        _width = Get(xml, "width", 1f);
        _height = Get(xml, "height", 1f);
    }

    public override void ApplyTo(Decal decal)
    {
        decal.MakeMove(_amount, _locked, _width, _height);
    }
}
